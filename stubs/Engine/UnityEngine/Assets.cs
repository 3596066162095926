// Stand-in for Unity's asset types: TextAsset, AudioClip (length from the WAV header), Texture2D (size from PNG bytes), Sprite.
using System;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }

        // Seconds of sound in a RIFF WAVE file: data size over the byte rate of its fmt chunk.
        internal static float WavLength(byte[] wav)
        {
            int channels = 1, rate = 44100, bits = 16;
            long data = 0;
            for (int pos = 12; pos + 8 <= wav.Length;)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt " && pos + 24 <= wav.Length)
                {
                    channels = BitConverter.ToInt16(wav, pos + 10);
                    rate = BitConverter.ToInt32(wav, pos + 12);
                    bits = BitConverter.ToInt16(wav, pos + 22);
                }
                else if (id == "data")
                {
                    data = Math.Min(size, wav.Length - pos - 8);
                }
                pos += 8 + size + (size & 1);
            }
            long byteRate = (long)rate * channels * bits / 8;
            return byteRate > 0 ? (float)data / byteRate : 0;
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }

        public int height { get; private set; }

        // A texture sized from a PNG's IHDR chunk; null if the bytes are no PNG.
        internal static Texture2D FromPng(byte[] png)
        {
            if (png == null || png.Length < 24 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G')
            {
                return null;
            }
            return new Texture2D(BigEndian(png, 16), BigEndian(png, 20));
        }

        private static int BigEndian(byte[] b, int i)
        {
            return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
        }
    }

    // No art here: a sprite is its name.
    public class Sprite : Object
    {
        internal Sprite(string name)
        {
            this.name = name;
        }
    }
}
