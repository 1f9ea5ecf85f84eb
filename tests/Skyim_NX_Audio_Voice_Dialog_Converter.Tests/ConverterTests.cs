/*
 * Runs the built converter as a mono child process, giving each test a fresh folder, and checks
 * the files it leaves there and what it prints. Each test builds its input with WriteWav, WriteXwm
 * or FuzHeader, then calls Convert, which goes through Run and returns the converter's standard
 * output. Results are read back with Int, WavSamples and the two layout asserts. xUnit makes a new
 * instance for every test, so the constructor creates the folder and Dispose deletes it. The fuz
 * tests call FuzUnpackerRepacker in-process instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Skyim_NX_Audio_Voice_Dialog_Converter.Tests
{
    // Runs the built converter as a user does, `mono <exe> <mode> <file>`, on files made in a folder of its own.
    public class ConverterTests : IDisposable
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A GUID in "N" form (32 hex digits, no dashes) gives every instance a folder of its own.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "converter-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The converter names its outputs after this file (voice.mcadpcm, voice.mcwav), and
        /// ConvertWav reads them by that name.
        /// </summary>
        readonly string wav;

        public ConverterTests()
        {
            Directory.CreateDirectory(dir);
            wav = Path.Combine(dir, "voice.wav");
        }

        public void Dispose()
        {
            // Recursive, so the outputs and anything the converter left behind go too; it throws
            // if the folder is already gone.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Starts the program directly, since redirecting output needs UseShellExecute off. The
        /// exit code is never read, so failures show only in the returned text or in missing files.
        /// </summary>
        static string Run(string fileName, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process process = Process.Start(psi))
            {
                // Output is read to the end before waiting, because waiting first could block once
                // the child fills the pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Only the exe path is quoted here, so callers quote their own file paths inside
        /// arguments.
        /// </summary>
        static string Convert(string arguments)
        {
            return Run("mono", "\"" + Path.Combine(Bin, "Skyim_NX_Audio_Voice_Dialog_Converter.exe") + "\" " + arguments);
        }

        // Writes voice.wav, converts it with the mode and returns the container, voice.mcadpcm or voice.mcwav.
        byte[] ConvertWav(string mode, int channels, short[] samples)
        {
            WriteWav(wav, channels, samples);
            Convert(mode + " \"" + wav + "\"");
            // Substring(1) drops the dash, so "-mcwav" reads voice.mcwav.
            return File.ReadAllBytes(Path.Combine(dir, "voice." + mode.Substring(1)));
        }

        /// <summary>
        /// Interleaved tone at 22050 Hz, amplitude 8000, where channel c plays 440 + 220c Hz so
        /// left and right differ. i / channels is the frame index: with 2 channels, sample 5 is
        /// frame 2 of channel 1.
        /// </summary>
        static short[] Tone(int frames, int channels)
        {
            short[] samples = new short[frames * channels];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (short)(8000 * Math.Sin(2 * Math.PI * (440 + 220 * (i % channels)) * (i / channels) / 22050.0));
            return samples;
        }

        // A 16-bit PCM wav whose fmt chunk does not stand at the canonical offset, so the program must have it rewritten.
        static void WriteWav(string path, int channels, short[] samples)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // RIFF size = 4 (WAVE) + 12 (JUNK) + 24 (fmt) + 8 (data header) + data bytes; 1000
                // mono samples give 48 + 2000 = 2048.
                writer.Write(4 + 12 + 24 + 8 + samples.Length * 2);
                // A 4-byte JUNK chunk moves fmt from offset 12 to 24 and the samples from 44 to
                // 56.
                writer.Write(Encoding.ASCII.GetBytes("WAVEJUNK"));
                writer.Write(4);
                writer.Write(0);
                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(22050);
                // Byte rate is rate × channels × 2; for stereo that is 88200.
                writer.Write(22050 * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
                foreach (short sample in samples)
                    writer.Write(sample);
            }
        }

        // An xWMA file: a tone encoded as wmav2 into a RIFF file whose form type is then set to "XWMA".
        static void WriteXwm(string path)
        {
            // -f wav forces a RIFF container despite the .xwm name, and -nostdin keeps ffmpeg off
            // the test's input.
            Run("ffmpeg", "-nostdin -loglevel error -y -f lavfi -i sine=frequency=440:sample_rate=22050:duration=1 -c:a wmav2 -f wav \"" + path + "\"");
            byte[] xwm = File.ReadAllBytes(path);
            // Only bytes 8..11, the form type "WAVE", change; the chunks stay as ffmpeg wrote
            // them.
            Encoding.ASCII.GetBytes("XWMA").CopyTo(xwm, 8);
            File.WriteAllBytes(path, xwm);
        }

        // The 12 bytes a fuz starts with: "FUZE", version 1, then the lip-sync length.
        static byte[] FuzHeader(int lipLength)
        {
            // BitConverter writes each int in machine byte order, 4 bytes apiece, making a 12-byte
            // header that the lip bytes and then the audio follow.
            return Encoding.ASCII.GetBytes("FUZE").Concat(BitConverter.GetBytes(1)).Concat(BitConverter.GetBytes(lipLength)).ToArray();
        }

        static int Int(byte[] bytes, int offset)
        {
            return BitConverter.ToInt32(bytes, offset);
        }

        static short[] Channel(short[] samples, int channels, int channel)
        {
            // Keeps every channels-th sample from index channel on; channels 2, channel 1 gives
            // samples 1, 3, 5 and so on.
            return samples.Where((sample, i) => i % channels == channel).ToArray();
        }

        // Channels 1, 0x0C, then the size of the payload that fills the rest.
        static void AssertMonoLayout(byte[] container)
        {
            // The payload starts at byte 12, so its stated size must be the container length minus
            // 12.
            Assert.Equal(new[] { 1, 0x0C, container.Length - 12 }, new[] { Int(container, 0), Int(container, 4), Int(container, 8) });
        }

        // Channels 2, 0x14, size1, offset2 = size1 + 20, size2, then the two payloads in that order; returns offset2.
        static int AssertStereoLayout(byte[] container)
        {
            int size1 = Int(container, 8), offset2 = Int(container, 12), size2 = Int(container, 16);
            // The stereo header is 20 bytes, and the second payload must start right after the
            // first and end the file. With size1 and size2 both 1000, offset2 must be 1020 and the
            // length 2020.
            Assert.Equal(new[] { 2, 0x14, size1 + 20, 20 + size1 + size2 }, new[] { Int(container, 0), Int(container, 4), offset2, container.Length });
            return offset2;
        }

        // The samples of a canonical 44-byte-header wav that stands at offset in bytes.
        static short[] WavSamples(byte[] bytes, int offset)
        {
            // In a canonical header the data id sits at +36; a wav that kept this test's JUNK
            // chunk has fmt body bytes there and fails.
            Assert.Equal("data", Encoding.ASCII.GetString(bytes, offset + 36, 4));
            // The data chunk's byte count at +40, halved for 16-bit samples.
            short[] samples = new short[Int(bytes, offset + 40) / 2];
            Buffer.BlockCopy(bytes, offset + 44, samples, 0, samples.Length * 2);
            return samples;
        }

        [Fact]
        public void HelpAndCreditsPrintTheirTexts()
        {
            string help = Convert("-help");
            Assert.Contains("Usage: ", help);
            // Formats and inputs must appear one per line, in this order.
            Assert.Contains("Acceptable Formats:" + Environment.NewLine + "mcadpcm" + Environment.NewLine + "mcwav", help);
            Assert.Contains("Acceptable Input Audio:" + Environment.NewLine + "wav" + Environment.NewLine + "xwm" + Environment.NewLine + "fuz", help);
            Assert.Contains("Credits:", Convert("-credits"));
        }

        [Fact]
        public void NoArgumentReportsTheError()
        {
            // With no mode argument the converter prints the IndexOutOfRangeException message
            // under its error heading.
            Assert.StartsWith("Unkown Error" + Environment.NewLine + "Index was outside the bounds of the array.", Convert(""));
        }

        [Fact]
        public void McadpcmEncodesAMonoWav()
        {
            byte[] container = ConvertWav("-mcadpcm", 1, Tone(1000, 1));
            AssertMonoLayout(container);
            // The payload's first field must equal the 1000 samples written, and the field 8 bytes
            // later the 22050 Hz rate.
            Assert.Equal(1000, Int(container, 12));
            Assert.Equal(22050, Int(container, 20));
            // A successful mcadpcm conversion removes the source wav.
            Assert.False(File.Exists(wav));
        }

        [Fact]
        public void McwavWrapsAMonoWav()
        {
            short[] samples = Tone(1000, 1);
            byte[] container = ConvertWav("-mcwav", 1, samples);
            AssertMonoLayout(container);
            // The mono samples come back unchanged from a canonical wav right after the 12-byte
            // header.
            Assert.Equal(samples, WavSamples(container, 12));
        }

        [Fact]
        public void McadpcmEncodesEachChannelOfAStereoWav()
        {
            byte[] container = ConvertWav("-mcadpcm", 2, Tone(1000, 2));
            int offset2 = AssertStereoLayout(container);
            // Each payload keeps the mono field offsets: count at +0 and rate at +8 from its start
            // (20 for the first payload, offset2 for the second).
            Assert.Equal(new[] { 1000, 22050, 1000, 22050 }, new[] { Int(container, 20), Int(container, 28), Int(container, offset2), Int(container, offset2 + 8) });
            Assert.False(File.Exists(wav));
        }

        [Fact]
        public void McwavSplitsAStereoWavIntoLeftThenRight()
        {
            short[] samples = Tone(1000, 2);
            byte[] container = ConvertWav("-mcwav", 2, samples);
            int offset2 = AssertStereoLayout(container);
            // Even-indexed (left) samples must fill the first payload and odd (right) the second.
            Assert.Equal(Channel(samples, 2, 0), WavSamples(container, 20));
            Assert.Equal(Channel(samples, 2, 1), WavSamples(container, offset2));
            Assert.False(File.Exists(wav));

            // An IMA-ADPCM wav can't be split: the error is printed and the input is kept.
            Run("ffmpeg", "-nostdin -loglevel error -y -f lavfi -i sine=sample_rate=22050:duration=1 -ac 2 -c:a adpcm_ima_wav \"" + wav + "\"");
            // Snapshot of the ADPCM input, so the file can be shown byte-for-byte unchanged after
            // the failed conversion.
            byte[] input = File.ReadAllBytes(wav);
            Convert("-mcwav \"" + wav + "\"");
            Assert.Equal(input, File.ReadAllBytes(wav));
        }

        [Fact]
        public void ThreeChannelsAreRefused()
        {
            // The header itself is valid, so only the three channels can cause the refusal.
            WriteWav(wav, 3, Tone(100, 3));

            Assert.StartsWith("ERROR: The audio file \"" + wav + "\"", Convert("-mcadpcm \"" + wav + "\""));
            Assert.False(File.Exists(Path.Combine(dir, "voice.mcadpcm")));
        }

        [Fact]
        public void McadpcmDecodesAnXwmFirst()
        {
            string input = Path.Combine(dir, "voice.xwm");
            WriteXwm(input);

            Convert("-mcadpcm \"" + input + "\"");

            byte[] container = File.ReadAllBytes(Path.Combine(dir, "voice.mcadpcm"));
            AssertMonoLayout(container);
            // The sine's 22050 Hz rate must survive decoding into the container.
            Assert.Equal(22050, Int(container, 20));
            Assert.False(File.Exists(input));
            // No voice.wav may remain beside the xwm after conversion.
            Assert.False(File.Exists(Path.Combine(dir, "voice.wav")));
        }

        [Fact]
        public void Part1fuzKeepsTheLipAndEncodesTheAudio()
        {
            string xwm = Path.Combine(dir, "audio.xwm"), fuz = Path.Combine(dir, "voice.fuz");
            WriteXwm(xwm);
            byte[] lip = Encoding.ASCII.GetBytes("lip-sync data");
            // Builds a fuz from the 12-byte header, the 13 lip bytes and then the whole XWMA file
            // as its audio.
            File.WriteAllBytes(fuz, FuzHeader(lip.Length).Concat(lip).Concat(File.ReadAllBytes(xwm)).ToArray());

            Convert("-part1fuz \"" + fuz + "\"");

            // The lip file must hold exactly the lip bytes, with no header.
            Assert.Equal(lip, File.ReadAllBytes(Path.Combine(dir, "voice.lip")));
            byte[] container = File.ReadAllBytes(Path.Combine(dir, "voice.mcadpcm"));
            AssertMonoLayout(container);
            Assert.False(File.Exists(fuz));
        }

        [Fact]
        public void FuzUnpackSplitsLipFromAudio()
        {
            string fuz = Path.Combine(dir, "voice.fuz");
            byte[] lip = { 1, 2, 3, 4, 5 }, audio = { 9, 8, 7 };
            File.WriteAllBytes(fuz, FuzHeader(lip.Length).Concat(lip).Concat(audio).ToArray());

            // The header states 5 lip bytes, so the 5 after byte 12 go to voice.lip and the
            // remaining 3 to voice.xwm.
            FuzUnpackerRepacker.FuzUnpackerRepacker.FuzUnpack(fuz);

            Assert.Equal(lip, File.ReadAllBytes(Path.Combine(dir, "voice.lip")));
            Assert.Equal(audio, File.ReadAllBytes(Path.Combine(dir, "voice.xwm")));
            Assert.False(File.Exists(fuz));

            // A fuz cut short of the lip-sync length it states fails, and is kept.
            byte[] truncated = FuzHeader(50).Concat(lip).ToArray();
            // The header claims 50 lip bytes, but only 5 follow.
            File.WriteAllBytes(fuz, truncated);
            // ThrowsAny passes for any exception type, subclasses included.
            Assert.ThrowsAny<Exception>(() => FuzUnpackerRepacker.FuzUnpackerRepacker.FuzUnpack(fuz));
            Assert.Equal(truncated, File.ReadAllBytes(fuz));
        }

        [Fact]
        public void FuzPackWritesTheHeaderTheLipThenTheAudio()
        {
            string lipPath = Path.Combine(dir, "voice.lip"), audioPath = Path.Combine(dir, "voice.xwm");
            File.WriteAllBytes(lipPath, new byte[] { 1, 2 });
            File.WriteAllBytes(audioPath, new byte[] { 3, 4, 5 });

            FuzUnpackerRepacker.FuzUnpackerRepacker.FuzPack(lipPath, audioPath);

            // voice.fuz is named after the lip file: a header stating 2 lip bytes, then the lip,
            // then the audio, 12 + 2 + 3 = 17 bytes.
            Assert.Equal(FuzHeader(2).Concat(new byte[] { 1, 2, 3, 4, 5 }).ToArray(), File.ReadAllBytes(Path.Combine(dir, "voice.fuz")));
            Assert.False(File.Exists(lipPath));

            // Packing onto a fuz that exists fails, and leaves the lip as it was.
            File.WriteAllBytes(lipPath, new byte[] { 1, 2 });
            // The voice.fuz from the first pack is still there. Assert.Throws requires exactly
            // IOException, not a subclass.
            Assert.Throws<IOException>(() => FuzUnpackerRepacker.FuzUnpackerRepacker.FuzPack(lipPath, audioPath));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(lipPath));
        }
    }
}
