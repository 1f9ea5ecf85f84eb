// Stand-in for the WavFile.WavFileSplitter channel splitter that the converter uses and no registry serves:
// it splits a PCM wav into one mono wav per channel.
using System;
using System.IO;
using System.Threading;

namespace WavFile
{
    public class WavFileSplitter
    {
        private readonly Action<double> progress;

        public WavFileSplitter(Action<double> progress)
        {
            this.progress = progress;
        }

        // Writes destination + source name without extension + ".CH01.wav", ".CH02.wav"... joined as plain strings,
        // each with the source's sample rate and bit depth.
        public void SplitWavFile(string sourceFileName, string destination, CancellationToken cancellationToken)
        {
            PcmWav wav = PcmWav.Read(sourceFileName);
            int sampleBytes = wav.BitsPerSample / 8;
            int frames = wav.Data.Length / (sampleBytes * wav.Channels);

            for (int channel = 0; channel < wav.Channels; channel++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                byte[] samples = new byte[frames * sampleBytes];
                for (int frame = 0; frame < frames; frame++)
                    Buffer.BlockCopy(wav.Data, (frame * wav.Channels + channel) * sampleBytes, samples, frame * sampleBytes, sampleBytes);

                PcmWav.Write(destination + Path.GetFileNameWithoutExtension(sourceFileName) + ".CH" + (channel + 1).ToString("D2") + ".wav",
                    1, wav.SampleRate, wav.BitsPerSample, samples);
                progress(100.0 * (channel + 1) / wav.Channels);
            }
        }
    }
}
