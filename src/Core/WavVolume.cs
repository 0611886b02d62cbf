using System;
using System.IO;
using System.Text;

namespace LSNetwork.Core
{
    public static class WavVolume
    {
        /// <summary>
        /// Scales PCM samples in a .wav file by a 0..1 factor and returns the adjusted audio
        /// as an in-memory WAV stream. Returns the original file unchanged when volume is ~1.0.
        /// </summary>
        public static Stream Scale(string path, float volume)
        {
            // Volume is clamped to 0..1; values above 1 never amplify.
            volume = Math.Max(0f, Math.Min(1f, volume));
            byte[] bytes = File.ReadAllBytes(path);
            // Near-full volume skips parsing and returns the file bytes as they are.
            if (volume >= 0.999f)
                return new MemoryStream(bytes);

            int dataOffset = FindDataChunk(bytes, out int dataLength);
            // Files without a data chunk are played unscaled.
            if (dataOffset < 0)
                return new MemoryStream(bytes);

            byte[] copy = (byte[])bytes.Clone();
            // Caps the end so a data size larger than the file cannot read past the buffer; the
            // loop needs i + 1 in range for each sample.
            int end = Math.Min(dataOffset + dataLength, copy.Length - 1);

            // Assumes 16-bit little-endian PCM; every byte pair in the chunk is treated as one
            // sample.
            for (int i = dataOffset; i + 1 <= end; i += 2)
            {
                short sample = (short)(copy[i] | (copy[i + 1] << 8));
                // Truncates toward zero, e.g. 1000 at 0.5 gives 500 and -3 at 0.5 gives -1.
                int scaled = (int)(sample * volume);
                if (scaled > 32767) scaled = 32767;
                if (scaled < -32768) scaled = -32768;
                copy[i] = (byte)(scaled & 0xFF);
                copy[i + 1] = (byte)((scaled >> 8) & 0xFF);
            }

            return new MemoryStream(copy);
        }

        /// <summary>Walks the WAV RIFF chunk list and returns where "data" PCM begins, and its length.</summary>
        private static int FindDataChunk(byte[] bytes, out int dataLength)
        {
            dataLength = 0;
            if (bytes.Length < 12) return -1;
            // "RIFF" at 0, size at 4, "WAVE" at 8, then chunks start at offset 12
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                // Size is unsigned little-endian; a size that runs past the end of the file takes pos
                // to the end, which ends the loop.
                long size = BitConverter.ToUInt32(bytes, pos + 4);
                int dataStart = pos + 8;
                if (id == "data")
                {
                    dataLength = (int)Math.Min(size, bytes.Length - dataStart);
                    return dataStart;
                }
                // A chunk with an odd size is followed by one pad byte, e.g. size 5 means the next
                // chunk starts 14 bytes after pos.
                pos = (int)Math.Min(dataStart + size + (size % 2), bytes.Length); // chunks are word-aligned
            }
            return -1;
        }
    }
}
