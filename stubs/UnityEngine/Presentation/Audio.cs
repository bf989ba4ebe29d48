// Stand-in for Unity engine: sound (AudioClip, AudioSource) as state holders; nothing is heard, but playing lasts the clip's length in game time.
namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public sealed class AudioClip : Object
    {
        private int m_Samples;
        private int m_Frequency;

        private AudioClip()
        {
        }

        /// <summary>Length in seconds.</summary>
        public float length { get { return m_Frequency <= 0 ? 0f : m_Samples / (float)m_Frequency; } }

        private AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

        public AudioDataLoadState loadState { get { return m_LoadState; } }

        internal static AudioClip Failed(string name)
        {
            AudioClip clip = Create(name, 0, 1, 44100, false);
            clip.m_LoadState = AudioDataLoadState.Failed;
            return clip;
        }

        /// <summary>A silent clip of lengthSamples samples at frequency Hz.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Frequency = frequency;
            return clip;
        }
    }

    /// <summary>Plays clips in game time: a non-looping clip stops once its length has passed (Time.time).</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;

        [System.NonSerialized] private bool m_Playing;
        [System.NonSerialized] private float m_StartPosition;   // clip position when play started or time was set
        [System.NonSerialized] private float m_StartTime;       // Time.time at that moment
        [System.NonSerialized] private float m_Position;        // position while stopped
        [System.NonSerialized] private float m_OneShotEnd = float.NegativeInfinity;

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (value != m_Clip) Stop();
                m_Clip = value;
            }
        }

        /// <summary>0..1.</summary>
        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set
            {
                if (m_Playing) Rebase();
                m_Loop = value;
            }
        }

        /// <summary>Position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                Refresh();
                return m_Playing ? CurrentPosition() : m_Position;
            }
            set
            {
                float length = m_Clip == null ? 0f : m_Clip.length;
                float t = Mathf.Clamp(value, 0f, length);
                m_Position = t;
                m_StartPosition = t;
                m_StartTime = Time.time;
            }
        }

        /// <summary>True while the clip (or a one-shot) is sounding.</summary>
        public bool isPlaying
        {
            get
            {
                Refresh();
                return m_Playing || Time.time < m_OneShotEnd;
            }
        }

        public void Play()
        {
            if (m_Clip == null) return;
            m_Playing = true;
            m_StartPosition = m_Position;
            m_StartTime = Time.time;
            Refresh();
        }

        public void Stop()
        {
            m_Playing = false;
            m_Position = 0f;
            m_OneShotEnd = float.NegativeInfinity;
        }

        /// <summary>Plays clip once over whatever is playing.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            float end = Time.time + clip.length;
            if (end > m_OneShotEnd) m_OneShotEnd = end;
        }

        private float CurrentPosition()
        {
            float p = m_StartPosition + (Time.time - m_StartTime);
            float length = m_Clip == null ? 0f : m_Clip.length;
            if (m_Loop && length > 0f) p %= length;
            return p;
        }

        private void Rebase()
        {
            m_StartPosition = CurrentPosition();
            m_StartTime = Time.time;
        }

        // A non-looping clip that has reached its end stops (and rewinds), as in Unity.
        private void Refresh()
        {
            if (!m_Playing || m_Loop) return;
            float length = m_Clip == null ? 0f : m_Clip.length;
            if (m_Clip == null || CurrentPosition() >= length)
            {
                m_Playing = false;
                m_Position = 0f;
            }
        }
    }
}
