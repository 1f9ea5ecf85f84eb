// Part of the stand-ins in stubs/: the RIFF/WAVE reading and writing that the channel splitter and the VGAudioCli stand-in share.
using System;
using System.IO;
using System.Text;

namespace WavFile
{
    internal class PcmWav
    {
        public int FormatTag, Channels, SampleRate, BitsPerSample;
        public byte[] Data;

        // Finds the fmt and data chunks wherever they stand; an extensible format reports its sub-format's tag.
        public static PcmWav Read(string path)
        {
            byte[] wav = File.ReadAllBytes(path);
            if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                throw new InvalidDataException(path + " is not a RIFF/WAVE file.");

            PcmWav result = new PcmWav();
            int fmt = -1;
            for (int pos = 12; pos + 8 <= wav.Length; )
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ")
                    fmt = pos + 8;
                else if (id == "data")
                {
                    result.Data = new byte[Math.Min(size, wav.Length - pos - 8)];
                    Buffer.BlockCopy(wav, pos + 8, result.Data, 0, result.Data.Length);
                }
                pos += 8 + size + (size & 1);
            }
            if (fmt < 0 || result.Data == null)
                throw new InvalidDataException(path + " has no fmt or data chunk.");

            result.FormatTag = BitConverter.ToUInt16(wav, fmt);
            result.Channels = BitConverter.ToInt16(wav, fmt + 2);
            result.SampleRate = BitConverter.ToInt32(wav, fmt + 4);
            result.BitsPerSample = BitConverter.ToInt16(wav, fmt + 14);
            if (result.FormatTag == 0xFFFE)
                result.FormatTag = BitConverter.ToUInt16(wav, fmt + 24);
            return result;
        }

        // Writes a PCM wav with the canonical 44-byte header.
        public static void Write(string path, int channels, int sampleRate, int bitsPerSample, byte[] data)
        {
            int blockAlign = channels * bitsPerSample / 8;
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + data.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)bitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(data.Length);
                writer.Write(data);
            }
        }
    }
}
