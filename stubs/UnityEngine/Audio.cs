// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioSource and AudioListener; nothing is heard, playing is kept as state.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float m_Length;

        internal AudioClip()
        {
        }

        // Seconds; known for WAV files (from the header), 0 otherwise.
        public float length { get { return m_Length; } }

        internal static Object FromFile(string file)
        {
            AudioClip clip = new AudioClip();
            if (!file.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
            {
                return clip;
            }
            try
            {
                byte[] d = File.ReadAllBytes(file);
                if (d.Length >= 44 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F')
                {
                    int pos = 12, byteRate = 0;
                    while (pos + 8 <= d.Length)
                    {
                        string id = System.Text.Encoding.ASCII.GetString(d, pos, 4);
                        int size = BitConverter.ToInt32(d, pos + 4);
                        if (id == "fmt " && pos + 20 <= d.Length)
                        {
                            byteRate = BitConverter.ToInt32(d, pos + 16);
                        }
                        else if (id == "data" && byteRate > 0)
                        {
                            clip.m_Length = (float)Math.Min(size, d.Length - pos - 8) / byteRate;
                        }
                        pos += 8 + size + (size & 1);
                    }
                }
            }
            catch (IOException)
            {
            }
            return clip;
        }
    }

    // Play/Stop/PlayOneShot are recorded: isPlaying is true from Play until Stop, or until the clip's
    // length has passed (Time.time) when it has one and does not loop.
    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_StartTime;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        // The last clip given to PlayOneShot, and how many times it was called.
        internal AudioClip m_LastOneShot;
        internal int m_OneShots;

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || clip == null)
                {
                    return false;
                }
                if (!loop && clip.length > 0f && Time.time - m_StartTime >= clip.length)
                {
                    m_Playing = false;
                }
                return m_Playing;
            }
        }

        public void Play()
        {
            m_Playing = clip != null;
            m_StartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            m_LastOneShot = clip;
            m_OneShots++;
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
