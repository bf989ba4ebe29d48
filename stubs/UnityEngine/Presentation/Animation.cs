// Stand-in for Unity engine: the legacy Animation component, its states and clips; time runs in game time, nothing is posed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    public enum AnimationBlendMode
    {
        Blend = 0,
        Additive = 1,
    }

    public sealed class AnimationClip : Object
    {
        /// <summary>Length in seconds.</summary>
        public float length { get; set; }

        public WrapMode wrapMode { get; set; }
    }

    /// <summary>One clip's playback in an Animation: its time advances by speed × game time while enabled.</summary>
    public sealed class AnimationState
    {
        private float m_Time;
        private float m_Stamp;          // Time.time when m_Time was last fixed
        private float m_Speed = 1f;
        private bool m_Enabled;
        private WrapMode m_WrapMode;

        internal AnimationState(AnimationClip clip, string name, WrapMode wrapMode)
        {
            this.clip = clip;
            this.name = name;
            m_WrapMode = wrapMode;
            weight = 1f;
        }

        internal AnimationState CopyState()
        {
            AnimationState s = new AnimationState(clip, name, m_WrapMode);
            s.m_Time = time;
            s.m_Stamp = Time.time;
            s.m_Speed = m_Speed;
            s.m_Enabled = m_Enabled;
            s.weight = weight;
            s.layer = layer;
            s.blendMode = blendMode;
            return s;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        public float length { get { return clip == null ? 0f : clip.length; } }

        public float weight { get; set; }

        public int layer { get; set; }

        public AnimationBlendMode blendMode { get; set; }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { Fix(); m_WrapMode = value; }
        }

        /// <summary>Playing; a disabled state keeps its time.</summary>
        public bool enabled
        {
            get { Fix(); return m_Enabled; }
            set { Fix(); m_Enabled = value; }
        }

        public float speed
        {
            get { return m_Speed; }
            set { Fix(); m_Speed = value; }
        }

        public float time
        {
            get { Fix(); return m_Time; }
            set { m_Time = value; m_Stamp = Time.time; }
        }

        public float normalizedTime
        {
            get { float l = length; return l <= 0f ? 0f : time / l; }
            set { time = value * length; }
        }

        // Brings m_Time up to now; a Once/Default state that reaches its end stops and rewinds, as in Unity.
        private void Fix()
        {
            float now = Time.time;
            if (m_Enabled && now != m_Stamp && m_Speed != 0f)
            {
                float t = m_Time + (now - m_Stamp) * m_Speed;
                float l = length;
                switch (m_WrapMode)
                {
                    case WrapMode.Loop:
                        if (l > 0f) { t %= l; if (t < 0f) t += l; }
                        break;
                    case WrapMode.PingPong:
                        if (l > 0f) { t %= 2f * l; if (t < 0f) t += 2f * l; if (t > l) t = 2f * l - t; }
                        break;
                    case WrapMode.ClampForever:
                        t = Mathf.Clamp(t, 0f, l);
                        break;
                    default:
                        if ((m_Speed > 0f && t >= l) || (m_Speed < 0f && t <= 0f))
                        {
                            t = 0f;
                            m_Enabled = false;
                        }
                        break;
                }
                m_Time = t;
            }
            m_Stamp = now;
        }
    }

    /// <summary>Legacy animation: clips by name and in the order they were added.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private AnimationClip m_Clip;
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
        // The states belong to one Animation: a clone made by Instantiate copies them on first use.
        [SerializeField] private List<AnimationState> m_States = new List<AnimationState>();
        [System.NonSerialized] private int m_StatesOwnerId;

        private List<AnimationState> States
        {
            get
            {
                int id = GetInstanceID();
                if (m_StatesOwnerId != id)
                {
                    List<AnimationState> copy = new List<AnimationState>();
                    if (m_States != null)
                        foreach (AnimationState s in m_States) copy.Add(s.CopyState());
                    m_States = copy;
                    m_StatesOwnerId = id;
                }
                return m_States;
            }
        }

        /// <summary>The default clip, played by Play().</summary>
        public AnimationClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        /// <summary>The state named name, or null.</summary>
        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in States)
                    if (s.name == name) return s;
                return null;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States)
                    if (s.enabled) return true;
                return false;
            }
        }

        /// <summary>Adds clip under newName (the first clip added becomes the default clip if none is set).</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) throw new System.ArgumentNullException("clip");
            List<AnimationState> states = States;
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].name == newName)
                {
                    states[i] = new AnimationState(clip, newName, Wrap(clip));
                    return;
                }
            }
            states.Add(new AnimationState(clip, newName, Wrap(clip)));
            if (m_Clip == null) m_Clip = clip;
        }

        public int GetClipCount() { return States.Count; }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s == null ? null : s.clip;
        }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            if (m_Clip == null) return false;
            foreach (AnimationState s in States)
                if (s.clip == m_Clip) return Play(s.name);
            return false;
        }

        /// <summary>Plays the named state and stops the others of its layer; the state keeps its time.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in States)
                if (s != state && s.layer == state.layer) s.enabled = false;
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        public void CrossFade(string animation)
        {
            Play(animation);
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        /// <summary>Stops every state and rewinds it.</summary>
        public void Stop()
        {
            foreach (AnimationState s in States)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s == null) return;
            s.enabled = false;
            s.time = 0f;
        }

        /// <summary>Poses the object at the current states' times: nothing to pose in the stand-in.</summary>
        public void Sample()
        {
        }

        /// <summary>The states, in the order their clips were added.</summary>
        public IEnumerator GetEnumerator()
        {
            return States.ToArray().GetEnumerator();
        }

        private WrapMode Wrap(AnimationClip clip)
        {
            return clip.wrapMode != WrapMode.Default ? clip.wrapMode : m_WrapMode;
        }
    }
}
