// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// A voice: settings kept as set, and playback simulated on the audio clock. A played clip
    /// counts as playing until its length (divided by pitch) has passed, or forever when
    /// looping; one-shots keep the source playing until they end. Nothing is heard.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private double m_StartDsp;
        private float m_StartOffset;
        private double m_OneShotsEndDsp = double.NegativeInfinity;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        public bool spatialize { get; set; }

        public float spread { get; set; }

        public AudioRolloffMode rolloffMode { get; set; }

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public int priority { get; set; } = 128;

        public bool isPlaying
        {
            get
            {
                double now = AudioSettings.dspTime;
                if (now < m_OneShotsEndDsp)
                {
                    return true;
                }
                if (!m_Playing || clip == null)
                {
                    return false;
                }
                return loop || now < m_StartDsp || Elapsed(now) < clip.length;
            }
        }

        /// <summary>Seconds into the clip (wrapped when looping).</summary>
        public float time
        {
            get
            {
                double now = AudioSettings.dspTime;
                if (!m_Playing || clip == null || now < m_StartDsp)
                {
                    return m_StartOffset;
                }
                float elapsed = Elapsed(now);
                float length = clip.length;
                if (loop && length > 0f)
                {
                    return elapsed % length;
                }
                return elapsed < length ? elapsed : 0f;
            }
            set
            {
                double now = AudioSettings.dspTime;
                if (m_Playing && now >= m_StartDsp)
                {
                    m_StartDsp = now;
                }
                m_StartOffset = value;
            }
        }

        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { time = clip != null ? value / (float)clip.frequency : 0f; }
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        /// <summary>
        /// Starts the clip when the audio clock reaches time: from the position set while stopped
        /// or paused, or from the start when the source was already playing.
        /// </summary>
        public void PlayScheduled(double time)
        {
            if (m_Playing)
            {
                m_StartOffset = 0f;
            }
            m_StartDsp = time;
            m_Playing = true;
        }

        /// <summary>Stops the clip and any one-shots, and rewinds.</summary>
        public void Stop()
        {
            m_Playing = false;
            m_StartOffset = 0f;
            m_OneShotsEndDsp = double.NegativeInfinity;
        }

        /// <summary>Plays the clip once over whatever else plays; the source stays busy until it ends.</summary>
        public void PlayOneShot(AudioClip shot, float volumeScale)
        {
            if (shot == null)
            {
                return;
            }
            double end = AudioSettings.dspTime + shot.length / Mathf.Max(0.01f, Mathf.Abs(pitch));
            if (end > m_OneShotsEndDsp)
            {
                m_OneShotsEndDsp = end;
            }
        }

        private float Elapsed(double now)
        {
            return m_StartOffset + (float)((now - m_StartDsp) * pitch);
        }
    }
}
