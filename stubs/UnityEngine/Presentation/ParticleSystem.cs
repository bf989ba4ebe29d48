// Stand-in for Unity engine: ParticleSystem as a play/pause/stop state holder (no particles are simulated).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [System.NonSerialized] private bool m_Playing;
        [System.NonSerialized] private bool m_Paused;

        /// <summary>Emitting (until Stop or Pause).</summary>
        public bool isPlaying { get { return m_Playing; } }

        public bool isPaused { get { return m_Paused; } }

        public bool isStopped { get { return !m_Playing && !m_Paused; } }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
        }

        public void Pause()
        {
            if (m_Playing) m_Paused = true;
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        /// <summary>Removes the particles alive: none in the stand-in.</summary>
        public void Clear()
        {
        }
    }
}
