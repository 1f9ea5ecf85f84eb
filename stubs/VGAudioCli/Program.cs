// Stand-in for VGAudioCli.exe, the audio converter that the converter starts from its own folder and no registry serves.
// "in.wav" "out.wav" rewrites a 16-bit PCM wav with the canonical 44-byte header; "in.wav" "out.dsp" encodes a mono one
// into DSP-ADPCM (a big-endian 96-byte header, then 8-byte frames of 14 samples).
using System;
using System.IO;
using WavFile;

namespace VGAudioCli
{
    class Program
    {
        // Predictor pairs in 4.11 fixed point (2048 is 1.0); each frame takes the pair and scale that fit it best.
        static readonly short[] Coefficients = { 0, 0, 2048, 0, 4096, -2048, 3686, -1843, 3072, -1229, 1843, 0, 2458, -614, 1024, 0 };

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: VGAudioCli.exe <input.wav> <output.wav|output.dsp>");
                return 1;
            }
            try
            {
                PcmWav wav = PcmWav.Read(args[0]);
                if (wav.FormatTag != 1 || wav.BitsPerSample != 16)
                {
                    Console.WriteLine("VGAudioCli: " + args[0] + " is not 16-bit PCM.");
                    return 1;
                }
                string extension = Path.GetExtension(args[1]).ToLowerInvariant();
                if (extension == ".wav")
                {
                    PcmWav.Write(args[1], wav.Channels, wav.SampleRate, 16, wav.Data);
                    return 0;
                }
                if (extension == ".dsp" && wav.Channels == 1)
                {
                    short[] samples = new short[wav.Data.Length / 2];
                    Buffer.BlockCopy(wav.Data, 0, samples, 0, samples.Length * 2);
                    File.WriteAllBytes(args[1], EncodeDsp(samples, wav.SampleRate));
                    return 0;
                }
                Console.WriteLine("VGAudioCli: cannot write " + args[1] + " (a .wav, or a .dsp from mono input).");
                return 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("VGAudioCli: " + ex.Message);
                return 1;
            }
        }

        static byte[] EncodeDsp(short[] samples, int sampleRate)
        {
            int frames = (samples.Length + 13) / 14;
            int nibbles = samples.Length / 14 * 16 + (samples.Length % 14 == 0 ? 0 : samples.Length % 14 + 2);
            byte[] dsp = new byte[96 + frames * 8];
            int hist1 = 0, hist2 = 0;
            for (int frame = 0; frame < frames; frame++)
                EncodeFrame(samples, frame * 14, dsp, 96 + frame * 8, ref hist1, ref hist2);

            WriteBigEndian(dsp, 0x00, samples.Length, 4);
            WriteBigEndian(dsp, 0x04, nibbles, 4);
            WriteBigEndian(dsp, 0x08, sampleRate, 4);
            // The loop flag and format (0x0C, 0x0E) stay zero: the sound does not loop.
            WriteBigEndian(dsp, 0x10, 2, 4);
            WriteBigEndian(dsp, 0x14, nibbles - 1, 4);
            WriteBigEndian(dsp, 0x18, 2, 4);
            for (int i = 0; i < 16; i++)
                WriteBigEndian(dsp, 0x1C + i * 2, Coefficients[i], 2);
            // Gain, the histories and the loop context stay zero; the initial predictor/scale is the first frame's.
            if (frames > 0)
                dsp[0x3F] = dsp[96];
            return dsp;
        }

        // Tries every predictor pair and scale on the frame, decoding as a player does, and keeps the closest.
        static void EncodeFrame(short[] samples, int start, byte[] dsp, int offset, ref int hist1, ref int hist2)
        {
            int count = Math.Min(14, samples.Length - start);
            long bestError = long.MaxValue;
            byte[] best = null;
            int bestHist1 = 0, bestHist2 = 0;
            for (int pair = 0; pair < 8; pair++)
            {
                for (int scale = 0; scale < 12; scale++)
                {
                    byte[] frame = new byte[8];
                    frame[0] = (byte)(pair << 4 | scale);
                    int h1 = hist1, h2 = hist2;
                    long error = 0;
                    for (int i = 0; i < count && error < bestError; i++)
                    {
                        int prediction = (Coefficients[pair * 2] * h1 + Coefficients[pair * 2 + 1] * h2 + 1024) >> 11;
                        int nibble = Math.Max(-8, Math.Min(7, (int)Math.Round((samples[start + i] - prediction) / (double)(1 << scale))));
                        int decoded = Math.Max(short.MinValue, Math.Min(short.MaxValue, prediction + (nibble << scale)));
                        error += (long)(samples[start + i] - decoded) * (samples[start + i] - decoded);
                        frame[1 + i / 2] |= (byte)((nibble & 0xF) << (i % 2 == 0 ? 4 : 0));
                        h2 = h1;
                        h1 = decoded;
                    }
                    if (error < bestError)
                    {
                        bestError = error;
                        best = frame;
                        bestHist1 = h1;
                        bestHist2 = h2;
                    }
                }
            }
            Buffer.BlockCopy(best, 0, dsp, offset, 8);
            hist1 = bestHist1;
            hist2 = bestHist2;
        }

        static void WriteBigEndian(byte[] array, int offset, int value, int size)
        {
            for (int i = 0; i < size; i++)
                array[offset + i] = (byte)(value >> (8 * (size - 1 - i)));
        }
    }
}
