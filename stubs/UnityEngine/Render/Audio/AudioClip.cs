// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>Sound data kept as interleaved float samples; length follows from the sample count.</summary>
    public sealed class AudioClip : Object
    {
        private float[] m_Data;
        private AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

        private AudioClip(string name, int lengthSamples, int channels, int frequency)
        {
            this.name = name;
            samples = lengthSamples;
            this.channels = channels;
            this.frequency = frequency;
            m_Data = new float[lengthSamples * channels];
        }

        /// <summary>Frames (samples per channel).</summary>
        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        /// <summary>Seconds.</summary>
        public float length
        {
            get { return frequency > 0 ? samples / (float)frequency : 0f; }
        }

        public AudioDataLoadState loadState
        {
            get { return m_LoadState; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive.");
            }
            return new AudioClip(name, lengthSamples, channels, frequency);
        }

        /// <summary>The data is always in memory here, so loading just marks it loaded.</summary>
        public bool LoadAudioData()
        {
            m_LoadState = AudioDataLoadState.Loaded;
            return true;
        }

        /// <summary>Writes interleaved samples starting at frame offsetSamples.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > m_Data.Length)
            {
                return false;
            }
            Array.Copy(data, 0, m_Data, start, Math.Min(data.Length, m_Data.Length - start));
            return true;
        }
    }
}
