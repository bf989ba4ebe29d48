// Stand-in for Unity engine: the legacy WWW loader, for local file:// addresses only (read at once, no network).
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private readonly string m_Url;
        private readonly byte[] m_Bytes;
        private readonly string m_Error;

        public WWW(string url)
        {
            m_Url = url;
            try
            {
                Uri uri = new Uri(url);
                if (!uri.IsFile) throw new IOException("no network in the stand-in");
                m_Bytes = File.ReadAllBytes(uri.LocalPath);
            }
            catch (Exception e)
            {
                m_Error = e.Message;
                Debug.Log("[www] " + url + ": " + m_Error);
            }
        }

        /// <summary>Loading is immediate.</summary>
        public bool isDone { get { return true; } }

        /// <summary>A clip with the length read from an Ogg Vorbis file (silent); loadState Failed if it cannot be read.</summary>
        public AudioClip GetAudioClip()
        {
            string name = Path.GetFileNameWithoutExtension(m_Url);
            int rate;
            long samples;
            if (m_Bytes == null || !OggLength(m_Bytes, out rate, out samples))
                return AudioClip.Failed(name);
            return AudioClip.Create(name, (int)Math.Min(samples, int.MaxValue), 1, rate, false);
        }

        public void Dispose()
        {
        }

        // Sample rate from the Vorbis identification header, sample count from the last page's granule position.
        private static bool OggLength(byte[] b, out int rate, out long samples)
        {
            rate = 0;
            samples = 0;
            if (b.Length < 58 || b[0] != 'O' || b[1] != 'g' || b[2] != 'g' || b[3] != 'S') return false;
            int segments = b[26];
            int header = 27 + segments;              // start of the first packet
            if (header + 16 > b.Length || b[header] != 1 || b[header + 1] != 'v') return false;
            rate = BitConverter.ToInt32(b, header + 12);
            for (int i = b.Length - 27; i >= 0; i--)
            {
                if (b[i] == 'O' && b[i + 1] == 'g' && b[i + 2] == 'g' && b[i + 3] == 'S')
                {
                    samples = BitConverter.ToInt64(b, i + 6);
                    return rate > 0 && samples >= 0;
                }
            }
            return false;
        }
    }
}
