/*
 * Converts a wav, xwm or fuz voice file into an mcwav or mcadpcm container by chaining external
 * tools and rewriting bytes on disk. Main reads a mode switch from args[0] and an input path from
 * args[1]. It runs xWMAEncode.exe to turn .xwm into .wav, runs VGAudioCli.exe on that .wav, and
 * reads the channel count from byte 22 of the result. Mono audio becomes one data block; stereo
 * audio is first split by WavFileSplitter into two channel wavs and becomes two blocks. For
 * mcadpcm each block is a VGAudioCli .dsp whose header ReverseBytes flips field by field. Every
 * intermediate file sits beside the input, and each external process is waited on before its
 * output is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;


using WavFile;
namespace Skyim_NX_Audio_Voice_Dialog_Converter
{
    /// <summary>
    /// Holds the entry point and the byte-order helper. There are no fields, so nothing is shared
    /// between calls except the files each branch writes and reads back.
    /// </summary>
    class Program
    {

    /// <summary>
    /// Dispatches on args[0]. The three converters are matched with StartsWith, so for example
    /// "-mcadpcmX" still selects mcadpcm, while "-help" and "-credits" need an exact match. Each
    /// mode is a separate if rather than an else chain, but the prefixes differ, so at most one
    /// branch runs. Only the converter branches read args[1], so "-help" works with a single
    /// argument.
    /// </summary>
    static void Main(string[] args)
    {
        // Any exception not caught locally ends up in the catch at the bottom, which prints it,
        // and Main then returns normally. This includes a missing args[0] or args[1], a failed
        // tool launch, a missing intermediate file, or a File.Move onto an existing name.
        try
        {
            // Four bytes copied verbatim after the channel count in single-channel output. As
            // little-endian they read 12, which is also the length of the mono header (channels,
            // this value, block size) before the data starts.
            byte[] mono_header = new byte[] { 0x0C, 0x00, 0x00, 0x00 };
            // Four bytes used in place of mono_header for two-channel output. As little-endian
            // they read 20, the length of the stereo header (channels, this value, size 1, offset
            // 2, size 2). The same 20 is added to the first block size to place the second block.
            byte[] stereo_header = new byte[] { 0x14, 0x00, 0x00, 0x00 };

            // mcadpcm mode: the audio is encoded to DSP ADPCM by VGAudioCli and wrapped with a
            // small little-endian header.
            if (args[0].StartsWith("-mcadpcm"))
             {

                // Every sibling path below is built by cutting the last three characters off this
                // string, so the input is expected to have a three-letter extension. For example,
                // "C:\v\a.xwm" gives "C:\v\a.wav", "C:\v\a.dsp" and "C:\v\a.mcadpcm".
                string MCADPCM_InputAudio = args[1];
                // Path.GetExtension includes the dot and the comparison is case-sensitive, so only
                // a lowercase ".xwm" is decoded first. Any other input is used as if it already
                // were the .wav.
                if (Path.GetExtension(MCADPCM_InputAudio) == ".xwm")
                {
                    // xWMAEncode.exe takes the source and destination as two quoted arguments.
                    // Quoting keeps paths that contain spaces as single arguments.
                    Process myProcess4 = new Process();
                    ProcessStartInfo psi4 = new ProcessStartInfo();
                    // With UseShellExecute off the file is launched directly, and CreateNoWindow
                    // then suppresses the console window.
                    psi4.UseShellExecute = false;
                    psi4.CreateNoWindow = true;
                    // The tools are resolved from the application's base directory, so they must
                    // be deployed next to this executable, not on the PATH.
                    psi4.FileName = AppDomain.CurrentDomain.BaseDirectory + "xWMAEncode.exe";
                    psi4.Arguments = '"' + MCADPCM_InputAudio + '"' + " " + '"' + MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "wav" + '"';
                    myProcess4.StartInfo = psi4;
                    myProcess4.Start();
                    // The .wav must be complete before VGAudioCli reads it, hence the blocking
                    // wait.
                    myProcess4.WaitForExit();
                }

                // VGAudioCli is given the same .wav path as input and output. It must finish
                // before byte 22 of that file is read below.
                Process myProcess2 = new Process();
                ProcessStartInfo psi2 = new ProcessStartInfo();
                psi2.UseShellExecute = false;
                psi2.CreateNoWindow = true;
                psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                // For an input of "a.wav" both quoted arguments are "a.wav"; for "a.xwm" both are
                // the "a.wav" just produced by xWMAEncode.
                psi2.Arguments = '"' + MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "wav" + '"' + " " + '"' + MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "wav" + '"';
                myProcess2.StartInfo = psi2;
                myProcess2.Start();
                myProcess2.WaitForExit();

                // Holds the channel count as an int. It is later written with
                // BitConverter.GetBytes, which yields all four bytes, so the output starts with a
                // 4-byte count such as 01 00 00 00.
                int mcadpcm_Channels;
                using (BinaryReader reader = new BinaryReader(File.OpenRead(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "wav")))
                {
                    // In the canonical RIFF/WAVE layout, the 16-bit channel count sits at offset
                    // 22 when the fmt chunk directly follows the 12-byte RIFF header. Only its low
                    // byte is read, which covers counts up to 255.
                    reader.BaseStream.Position = 22; //Channels
                    mcadpcm_Channels = reader.ReadByte();
                    reader.Close();
                }

                // The channel tests are separate ifs; a count of 0 matches none of them, so
                // nothing is written for it.
                if (mcadpcm_Channels == 1)
                {

                    // From here the mono block encodes the .wav to .dsp, flips the header, renames
                    // the result to .adpcm, wraps it in the 12-byte header and deletes the
                    // intermediates.
                    psi2.UseShellExecute = false;
                    psi2.CreateNoWindow = true;
                    psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                    // The process object and its start info are reused with new arguments.
                    psi2.Arguments = '"' + MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "wav" + '"' + " " + '"' + MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "dsp" + '"';
                    myProcess2.StartInfo = psi2;
                    myProcess2.Start();
                    // Start on a Process whose earlier run has exited launches a fresh run with
                    // the updated StartInfo; WaitForExit again blocks until the .dsp exists.
                    myProcess2.WaitForExit();


                    // The whole .dsp is loaded so its header can be edited in memory. The calls
                    // below touch bytes 0 to 95 only, so the file must be at least 96 bytes or
                    // ReverseBytes throws. The data after byte 95 is left as written.
                    byte[] dsp_endianness_bytes = File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "dsp");
                    //Sample count

                    ReverseBytes(dsp_endianness_bytes, 0, 4);

                    //Nibble count

                    ReverseBytes(dsp_endianness_bytes, 4, 4);

                    //Play sample rate

                    ReverseBytes(dsp_endianness_bytes, 8, 4);

                    //Loop flag

                    ReverseBytes(dsp_endianness_bytes, 12, 4);

                    //Start address

                    ReverseBytes(dsp_endianness_bytes, 16, 4);

                    //End address

                    ReverseBytes(dsp_endianness_bytes, 20, 4);

                    //Current address

                    ReverseBytes(dsp_endianness_bytes, 24, 4);

                    //Sample Coefficients

                    ReverseBytes(dsp_endianness_bytes, 28, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness_bytes, 30, 2);
                    ReverseBytes(dsp_endianness_bytes, 32, 2);
                    ReverseBytes(dsp_endianness_bytes, 34, 2);
                    ReverseBytes(dsp_endianness_bytes, 36, 2);
                    ReverseBytes(dsp_endianness_bytes, 38, 2);
                    ReverseBytes(dsp_endianness_bytes, 40, 2);
                    ReverseBytes(dsp_endianness_bytes, 42, 2);
                    ReverseBytes(dsp_endianness_bytes, 44, 2);

                    ReverseBytes(dsp_endianness_bytes, 46, 2); // Yn2
                    ReverseBytes(dsp_endianness_bytes, 48, 2); // Yn1

                    //Loop Start Sample Coefficients

                    ReverseBytes(dsp_endianness_bytes, 50, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness_bytes, 52, 2);
                    ReverseBytes(dsp_endianness_bytes, 54, 2);
                    ReverseBytes(dsp_endianness_bytes, 56, 2);
                    ReverseBytes(dsp_endianness_bytes, 58, 2);
                    ReverseBytes(dsp_endianness_bytes, 60, 2);
                    ReverseBytes(dsp_endianness_bytes, 62, 2);
                    ReverseBytes(dsp_endianness_bytes, 64, 2);
                    ReverseBytes(dsp_endianness_bytes, 66, 2);

                    ReverseBytes(dsp_endianness_bytes, 68, 2); // Yn2
                    ReverseBytes(dsp_endianness_bytes, 70, 2); // Yn1

                    //Loop End Sample Coefficients

                    ReverseBytes(dsp_endianness_bytes, 72, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness_bytes, 74, 2);
                    ReverseBytes(dsp_endianness_bytes, 76, 2);
                    ReverseBytes(dsp_endianness_bytes, 78, 2);
                    ReverseBytes(dsp_endianness_bytes, 80, 2);
                    ReverseBytes(dsp_endianness_bytes, 82, 2);
                    ReverseBytes(dsp_endianness_bytes, 84, 2);
                    ReverseBytes(dsp_endianness_bytes, 86, 2);
                    ReverseBytes(dsp_endianness_bytes, 88, 2);

                    ReverseBytes(dsp_endianness_bytes, 90, 2); // Yn2
                    ReverseBytes(dsp_endianness_bytes, 92, 2); // Yn1

                    // The last swapped pair ends at byte 95, making the edited region exactly 96
                    // bytes.
                    ReverseBytes(dsp_endianness_bytes, 94, 2); //Loop initial state?

                    // The edited bytes overwrite the .dsp before the rename, so the .adpcm holds
                    // the flipped header.
                    File.WriteAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "dsp", dsp_endianness_bytes);
                    // File.Move throws if "a.adpcm" already exists, for example from an earlier
                    // run that stopped before cleanup. The outer catch then reports it and no
                    // .mcadpcm is written.
                    File.Move(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "dsp", MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm");

                    // Size of the whole .adpcm, including its 96-byte header, since that header is
                    // embedded as well.
                    int mcadpcm_adpcmSize = File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm").Length;
                    // FileMode.Create truncates any earlier output. The header is then built by
                    // reopening the file in Append mode once per field: count at 0, mono_header at
                    // 4, size at 8, data from 12.
                    using (FileStream fs = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Create, FileAccess.Write))
                    {
                        // Writes the channel count as 4 bytes, here 01 00 00 00 on a little-endian
                        // machine.
                        fs.Write(BitConverter.GetBytes(mcadpcm_Channels), 0, BitConverter.GetBytes(mcadpcm_Channels).Length);
                    }

                    using (FileStream fs2 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs2.Write(mono_header, 0, mono_header.Length);
                    }

                    using (FileStream fs3 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        // Example: a 5000-byte .adpcm writes 88 13 00 00 here, and the finished
                        // file is 12 + 5000 = 5012 bytes long.
                        fs3.Write(BitConverter.GetBytes(mcadpcm_adpcmSize), 0, BitConverter.GetBytes(mcadpcm_adpcmSize).Length);
                    }

                    using (FileStream fs4 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        // The .adpcm is read from disk twice, once for the bytes and once for the
                        // length. Both reads see the same file, which nothing rewrites in between.
                        fs4.Write(File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm"), 0, File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm").Length);
                    }

                    // File.Delete does not throw for a missing path, so deleting both .wav and
                    // .xwm covers either kind of input. The empty catch only swallows locking or
                    // permission errors. For a ".wav" or ".xwm" input this also removes the input
                    // itself.
                    try
                    {
                        File.Delete(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm");
                        File.Delete(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "wav");
                        File.Delete(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "xwm");
                    }
                    catch
                    {

                    }

                }
                // Stereo: the .wav is split into one wav per channel, each channel is encoded to
                // its own .dsp, and the two become consecutive blocks after a 20-byte header.
                if (mcadpcm_Channels == 2)
                {
                    // The progress callback writes an empty string, so the split reports nothing
                    // visible.
                    var progressIndicator = new Action<Double>(value => Console.Write(""));
                    WavFileSplitter wfs = new WavFileSplitter(progressIndicator);
                    // The second argument is the input's directory plus "\error". The channel file
                    // names built below must match what SplitWavFile writes for that argument.
                    // Unlike mcwav mode, a split failure here is not caught locally and goes to
                    // the outer catch.
                    wfs.SplitWavFile(
                        MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "wav",
                        Path.GetDirectoryName(MCADPCM_InputAudio) + @"\error",
                        CancellationToken.None);

                    try
                    {
                        // The combined .wav is no longer needed once split. If it is the input
                        // itself, the input is gone after this point.
                        File.Delete(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "wav");
                    }
                    catch
                    {
                     

                    }




                    // Channel 1 goes to "a.dsp", the same name the mono path uses, so the rename
                    // to "a.adpcm" below works the same way.
                    psi2.UseShellExecute = false;
                    psi2.CreateNoWindow = true;
                    psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                    // For input "C:\v\a.wav" the source string built here is
                    // "C:\v\errora.CH01.wav": directory, then "\error", then the file name minus
                    // its last four characters, then ".CH01.wav".
                    psi2.Arguments = '"' + Path.GetDirectoryName(MCADPCM_InputAudio) + @"\error" + Path.GetFileName(MCADPCM_InputAudio).Remove(Path.GetFileName(MCADPCM_InputAudio).Length - 4) + ".CH01.wav" + '"' + " " + '"' + MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "dsp" + '"';
                    myProcess2.StartInfo = psi2;
                    myProcess2.Start();
                    myProcess2.WaitForExit();


                    psi2.UseShellExecute = false;
                    psi2.CreateNoWindow = true;
                    psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                    // Channel 2 goes to a name built by cutting four characters instead of three,
                    // so "C:\v\a.wav" gives "C:\v\a_2.dsp". It must not collide with the channel 1
                    // file.
                    psi2.Arguments = '"' + Path.GetDirectoryName(MCADPCM_InputAudio) + @"\error" + Path.GetFileName(MCADPCM_InputAudio).Remove(Path.GetFileName(MCADPCM_InputAudio).Length - 4) + ".CH02.wav" + '"' + " " + '"' + MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.dsp" + '"';
                    myProcess2.StartInfo = psi2;
                    myProcess2.Start();
                    myProcess2.WaitForExit();


                    // The first channel's .dsp gets the same 96-byte header flip as in the mono
                    // case.
                    byte[] dsp_endianness1_bytes = File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "dsp");
                    //Sample count

                    ReverseBytes(dsp_endianness1_bytes, 0, 4);

                    //Nibble count

                    ReverseBytes(dsp_endianness1_bytes, 4, 4);

                    //Play sample rate

                    ReverseBytes(dsp_endianness1_bytes, 8, 4);

                    //Loop flag

                    ReverseBytes(dsp_endianness1_bytes, 12, 4);

                    //Start address

                    ReverseBytes(dsp_endianness1_bytes, 16, 4);

                    //End address

                    ReverseBytes(dsp_endianness1_bytes, 20, 4);

                    //Current address

                    ReverseBytes(dsp_endianness1_bytes, 24, 4);

                    //Sample Coefficients

                    ReverseBytes(dsp_endianness1_bytes, 28, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness1_bytes, 30, 2);
                    ReverseBytes(dsp_endianness1_bytes, 32, 2);
                    ReverseBytes(dsp_endianness1_bytes, 34, 2);
                    ReverseBytes(dsp_endianness1_bytes, 36, 2);
                    ReverseBytes(dsp_endianness1_bytes, 38, 2);
                    ReverseBytes(dsp_endianness1_bytes, 40, 2);
                    ReverseBytes(dsp_endianness1_bytes, 42, 2);
                    ReverseBytes(dsp_endianness1_bytes, 44, 2);

                    ReverseBytes(dsp_endianness1_bytes, 46, 2); // Yn2
                    ReverseBytes(dsp_endianness1_bytes, 48, 2); // Yn1

                    //Loop Start Sample Coefficients

                    ReverseBytes(dsp_endianness1_bytes, 50, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness1_bytes, 52, 2);
                    ReverseBytes(dsp_endianness1_bytes, 54, 2);
                    ReverseBytes(dsp_endianness1_bytes, 56, 2);
                    ReverseBytes(dsp_endianness1_bytes, 58, 2);
                    ReverseBytes(dsp_endianness1_bytes, 60, 2);
                    ReverseBytes(dsp_endianness1_bytes, 62, 2);
                    ReverseBytes(dsp_endianness1_bytes, 64, 2);
                    ReverseBytes(dsp_endianness1_bytes, 66, 2);

                    ReverseBytes(dsp_endianness1_bytes, 68, 2); // Yn2
                    ReverseBytes(dsp_endianness1_bytes, 70, 2); // Yn1

                    //Loop End Sample Coefficients

                    ReverseBytes(dsp_endianness1_bytes, 72, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness1_bytes, 74, 2);
                    ReverseBytes(dsp_endianness1_bytes, 76, 2);
                    ReverseBytes(dsp_endianness1_bytes, 78, 2);
                    ReverseBytes(dsp_endianness1_bytes, 80, 2);
                    ReverseBytes(dsp_endianness1_bytes, 82, 2);
                    ReverseBytes(dsp_endianness1_bytes, 84, 2);
                    ReverseBytes(dsp_endianness1_bytes, 86, 2);
                    ReverseBytes(dsp_endianness1_bytes, 88, 2);

                    ReverseBytes(dsp_endianness1_bytes, 90, 2); // Yn2
                    ReverseBytes(dsp_endianness1_bytes, 92, 2); // Yn1

                    ReverseBytes(dsp_endianness1_bytes, 94, 2); //Loop initial state?

                    File.WriteAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "dsp", dsp_endianness1_bytes);
                    // As in the mono path, File.Move fails if "a.adpcm" is left over from an
                    // earlier run.
                    File.Move(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "dsp", MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm");


                    // The second channel's .dsp receives an identical flip, so both blocks end up
                    // with the same byte order.
                    byte[] dsp_endianness2_bytes = File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.dsp");
                    //Sample count

                    ReverseBytes(dsp_endianness2_bytes, 0, 4);

                    //Nibble count

                    ReverseBytes(dsp_endianness2_bytes, 4, 4);

                    //Play sample rate

                    ReverseBytes(dsp_endianness2_bytes, 8, 4);

                    //Loop flag

                    ReverseBytes(dsp_endianness2_bytes, 12, 4);

                    //Start address

                    ReverseBytes(dsp_endianness2_bytes, 16, 4);

                    //End address

                    ReverseBytes(dsp_endianness2_bytes, 20, 4);

                    //Current address

                    ReverseBytes(dsp_endianness2_bytes, 24, 4);

                    //Sample Coefficients

                    ReverseBytes(dsp_endianness2_bytes, 28, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness2_bytes, 30, 2);
                    ReverseBytes(dsp_endianness2_bytes, 32, 2);
                    ReverseBytes(dsp_endianness2_bytes, 34, 2);
                    ReverseBytes(dsp_endianness2_bytes, 36, 2);
                    ReverseBytes(dsp_endianness2_bytes, 38, 2);
                    ReverseBytes(dsp_endianness2_bytes, 40, 2);
                    ReverseBytes(dsp_endianness2_bytes, 42, 2);
                    ReverseBytes(dsp_endianness2_bytes, 44, 2);

                    ReverseBytes(dsp_endianness2_bytes, 46, 2); // Yn2
                    ReverseBytes(dsp_endianness2_bytes, 48, 2); // Yn1

                    //Loop Start Sample Coefficients

                    ReverseBytes(dsp_endianness2_bytes, 50, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness2_bytes, 52, 2);
                    ReverseBytes(dsp_endianness2_bytes, 54, 2);
                    ReverseBytes(dsp_endianness2_bytes, 56, 2);
                    ReverseBytes(dsp_endianness2_bytes, 58, 2);
                    ReverseBytes(dsp_endianness2_bytes, 60, 2);
                    ReverseBytes(dsp_endianness2_bytes, 62, 2);
                    ReverseBytes(dsp_endianness2_bytes, 64, 2);
                    ReverseBytes(dsp_endianness2_bytes, 66, 2);

                    ReverseBytes(dsp_endianness2_bytes, 68, 2); // Yn2
                    ReverseBytes(dsp_endianness2_bytes, 70, 2); // Yn1

                    //Loop End Sample Coefficients

                    ReverseBytes(dsp_endianness2_bytes, 72, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness2_bytes, 74, 2);
                    ReverseBytes(dsp_endianness2_bytes, 76, 2);
                    ReverseBytes(dsp_endianness2_bytes, 78, 2);
                    ReverseBytes(dsp_endianness2_bytes, 80, 2);
                    ReverseBytes(dsp_endianness2_bytes, 82, 2);
                    ReverseBytes(dsp_endianness2_bytes, 84, 2);
                    ReverseBytes(dsp_endianness2_bytes, 86, 2);
                    ReverseBytes(dsp_endianness2_bytes, 88, 2);

                    ReverseBytes(dsp_endianness2_bytes, 90, 2); // Yn2
                    ReverseBytes(dsp_endianness2_bytes, 92, 2); // Yn1

                    ReverseBytes(dsp_endianness2_bytes, 94, 2); //Loop initial state?

                    File.WriteAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.dsp", dsp_endianness2_bytes);
                    // Renamed to "a_2.adpcm", kept apart from channel 1's "a.adpcm".
                    File.Move(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.dsp", MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.adpcm");

                    // The split channel wavs are removed only after both encodes have finished,
                    // since VGAudioCli read them above.
                    try
                    {
                        File.Delete(Path.GetDirectoryName(MCADPCM_InputAudio) + @"\error" + Path.GetFileName(MCADPCM_InputAudio).Remove(Path.GetFileName(MCADPCM_InputAudio).Length - 4) + ".CH01.wav");
                        File.Delete(Path.GetDirectoryName(MCADPCM_InputAudio) + @"\error" + Path.GetFileName(MCADPCM_InputAudio).Remove(Path.GetFileName(MCADPCM_InputAudio).Length - 4) + ".CH02.wav");
                    }
                    catch
                    {

                    }


                    // Both sizes include each .adpcm's own 96-byte header, because the files are
                    // embedded whole.
                    int mcadpcm_adpcm1Size = File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm").Length;
                    int mcadpcm_adpcm2Size = File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.adpcm").Length;

                    // Stereo layout: count at 0, stereo_header at 4, size 1 at 8, offset 2 at 12,
                    // size 2 at 16, block 1 from 20, then block 2.
                    using (FileStream fs = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(BitConverter.GetBytes(mcadpcm_Channels), 0, BitConverter.GetBytes(mcadpcm_Channels).Length);
                    }

                    using (FileStream fs2 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs2.Write(stereo_header, 0, stereo_header.Length);
                    }

                    using (FileStream fs3 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs3.Write(BitConverter.GetBytes(mcadpcm_adpcm1Size), 0, BitConverter.GetBytes(mcadpcm_adpcm1Size).Length);
                    }

                    // Equals mcadpcm_adpcm1Size + 20, computed by reading the file again. Example:
                    // a 4000-byte first block lies at bytes 20 to 4019, so 4020 is written and the
                    // second block starts there.
                    int mcadpcm_adpcm2Offset = File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm").Length + 20;

                    using (FileStream fs4 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs4.Write(BitConverter.GetBytes(mcadpcm_adpcm2Offset), 0, BitConverter.GetBytes(mcadpcm_adpcm2Offset).Length);
                    }

                    using (FileStream fs5 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs5.Write(BitConverter.GetBytes(mcadpcm_adpcm2Size), 0, BitConverter.GetBytes(mcadpcm_adpcm2Size).Length);
                    }

                    using (FileStream fs6 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        // Block 1 is written directly after the 20-byte header, so it starts at
                        // byte 20.
                        fs6.Write(File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm"), 0, File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm").Length);
                    }

                    using (FileStream fs7 = new FileStream(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        // Block 2 is appended straight after block 1, which makes the offset
                        // written above point at its first byte.
                        fs7.Write(File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.adpcm"), 0, File.ReadAllBytes(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.adpcm").Length);
                    }

                    // The input path itself is removed here as well. File.Delete ignores missing
                    // files, so an input already deleted as the .wav causes no error.
                    try
                    {
                        File.Delete(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 3) + "adpcm");
                        File.Delete(MCADPCM_InputAudio.Remove(MCADPCM_InputAudio.Length - 4) + "_2.adpcm");
                        // Stereo cleanup deletes the input file by its own name. The mono path
                        // removes it only as the .wav or .xwm that it deletes.
                        File.Delete(MCADPCM_InputAudio);
                    }
                    catch
                    {

                    }
                }
                // Three or more channels only print this message. Nothing is encoded or deleted,
                // so the .wav written by VGAudioCli above stays on disk.
                if (mcadpcm_Channels >= 3)
                {
                    Console.WriteLine("ERROR: The audio file " + '"' + MCADPCM_InputAudio + '"' + " appears to have more than 3 channels, currently 3 channel wavs are not supported. To fix this please lower the channels to 1 (mono) or 2 (stereo).");
                }
            }

               // mcwav mode: same header layout as mcadpcm, but the blocks are the .wav files
               // themselves rather than encoded DSP data.
               if (args[0].StartsWith("-mcwav"))
             {

            // As in mcadpcm, sibling names come from cutting the last three characters, so
            // "C:\v\a.xwm" gives "C:\v\a.wav" and "C:\v\a.mcwav".
            string MCWAV_InputAudio = args[1];
            // Only a lowercase ".xwm" extension triggers the xWMAEncode step.
            if (Path.GetExtension(MCWAV_InputAudio) == ".xwm")
            {
                Process myProcess = new Process();
                ProcessStartInfo psi1 = new ProcessStartInfo();
                psi1.UseShellExecute = false;
                psi1.CreateNoWindow = true;
                psi1.FileName = AppDomain.CurrentDomain.BaseDirectory + "xWMAEncode.exe";
                psi1.Arguments = '"' + MCWAV_InputAudio + '"' + " " + '"' + MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav" + '"';
                myProcess.StartInfo = psi1;
                myProcess.Start();
                myProcess.WaitForExit();
            }

                // VGAudioCli rewrites the .wav onto the same path. The block below embeds whatever
                // bytes it leaves there.
                Process myProcess2 = new Process();
                ProcessStartInfo psi2 = new ProcessStartInfo();
                psi2.UseShellExecute = false;
                psi2.CreateNoWindow = true;
                psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                psi2.Arguments = '"' + MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav" + '"' + " " + '"' + MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav" + '"';
                myProcess2.StartInfo = psi2;
                myProcess2.Start();
                myProcess2.WaitForExit();

                int mcwav_Channels;
                using (BinaryReader reader = new BinaryReader(File.OpenRead(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav")))
                {
                    // Reads the low byte of the 16-bit channel count at the canonical WAVE offset
                    // 22, as in mcadpcm mode.
                    reader.BaseStream.Position = 22; //Channels
                    mcwav_Channels = reader.ReadByte();
                    reader.Close();
                }

                if (mcwav_Channels == 1)
                {
                    // The size covers the whole wav, RIFF header included, because the entire file
                    // is embedded.
                    int mcwav_wavSize = File.ReadAllBytes(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav").Length;

                    // Create truncates any earlier .mcwav. The header is then appended field by
                    // field: count, mono_header, size, and data from byte 12.
                    using (FileStream fs = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(BitConverter.GetBytes(mcwav_Channels), 0, BitConverter.GetBytes(mcwav_Channels).Length);
                    }

                    using (FileStream fs2 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        fs2.Write(mono_header, 0, mono_header.Length);
                    }

                    using (FileStream fs3 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        fs3.Write(BitConverter.GetBytes(mcwav_wavSize), 0, BitConverter.GetBytes(mcwav_wavSize).Length);
                    }

                    using (FileStream fs4 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        // Example: a 10000-byte wav writes 10 27 00 00 as the size, and the .mcwav
                        // is 10012 bytes.
                        fs4.Write(File.ReadAllBytes(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav"), 0, File.ReadAllBytes(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav").Length);
                    }

                    // Removes the .wav and, if present, the .xwm. Either one may be the input
                    // itself.
                    try
                    {
                        File.Delete(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav");
                        File.Delete(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "xwm");
                    }
                    catch
                    {

                    }

                }

        // Stereo mcwav: split, delete the combined .wav, then embed both channel wavs unchanged.
        if (mcwav_Channels == 2)
        {
            // A split failure is printed here and the conversion stops, so the wav is kept.
            try
            {
                // Uses the same silent progress callback and "\error" destination as mcadpcm mode.
                var progressIndicator = new Action<Double>(value => Console.Write(""));
                WavFileSplitter wfs = new WavFileSplitter(progressIndicator);
                wfs.SplitWavFile(
                    MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav",
                    Path.GetDirectoryName(MCWAV_InputAudio) + @"\error",
                    CancellationToken.None);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // Leaves Main entirely, so no later mode check runs and the .mcwav is not created.
                return;

            }
            try
            {
                // Runs only after a successful split. If the input was a .wav, it is deleted here.
                File.Delete(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "wav");
            }
            catch
            {


            }

                    // Channel file names are built exactly as for mcadpcm, for example
                    // "C:\v\errora.CH01.wav" for input "C:\v\a.wav". Both files must exist or
                    // ReadAllBytes throws to the outer catch.
                    int mcwav_wav1Size = File.ReadAllBytes(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH01.wav").Length;
                    int mcwav_wav2Size = File.ReadAllBytes(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH02.wav").Length;

                    // Same 20-byte stereo header as mcadpcm: count, stereo_header, size 1, offset
                    // 2, size 2.
                    using (FileStream fs = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(BitConverter.GetBytes(mcwav_Channels), 0, BitConverter.GetBytes(mcwav_Channels).Length);
                    }

                    using (FileStream fs2 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        fs2.Write(stereo_header, 0, stereo_header.Length);
                    }

                    using (FileStream fs3 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        fs3.Write(BitConverter.GetBytes(mcwav_wav1Size), 0, BitConverter.GetBytes(mcwav_wav1Size).Length);
                    }

                    // Equals mcwav_wav1Size + 20. Example: a 6000-byte first channel gives an
                    // offset of 6020.
                    int mcwav_wav2Offset = File.ReadAllBytes(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH01.wav").Length + 20;

                    using (FileStream fs4 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        fs4.Write(BitConverter.GetBytes(mcwav_wav2Offset), 0, BitConverter.GetBytes(mcwav_wav2Offset).Length);
                    }

                    using (FileStream fs5 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        fs5.Write(BitConverter.GetBytes(mcwav_wav2Size), 0, BitConverter.GetBytes(mcwav_wav2Size).Length);
                    }

                    using (FileStream fs6 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        // The first channel wav is written straight after the header, starting at
                        // byte 20.
                        fs6.Write(File.ReadAllBytes(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH01.wav"), 0, File.ReadAllBytes(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH01.wav").Length);
                    }

                    using (FileStream fs7 = new FileStream(MCWAV_InputAudio.Remove(MCWAV_InputAudio.Length - 3) + "mcwav", FileMode.Append))
                    {
                        // The second channel wav follows immediately, at the offset written above.
                        fs7.Write(File.ReadAllBytes(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH02.wav"), 0, File.ReadAllBytes(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH02.wav").Length);
                    }

                    // Removes both channel wavs, then the input. A missing input (already deleted
                    // as the .wav) is ignored by File.Delete.
                    try
                    {
                        File.Delete(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH01.wav");
                        File.Delete(Path.GetDirectoryName(MCWAV_InputAudio) + @"\error" + Path.GetFileName(MCWAV_InputAudio).Remove(Path.GetFileName(MCWAV_InputAudio).Length - 4) + ".CH02.wav");
                        File.Delete(MCWAV_InputAudio);
                    }
                    catch
                    {

                    }
        }
        // Prints the unsupported-channel message. Nothing is written, and the .wav is left in
        // place.
        if (mcwav_Channels >= 3)
                {
                    Console.WriteLine("ERROR: The audio file " + '"' + MCWAV_InputAudio + '"' + " appears to have more than 3 channels, currently 3 channel wavs are not supported. To fix this please lower the channels to 1 (mono) or 2 (stereo).");
                }
            }

            // fuz mode: FuzUnpack is called on args[1], then the mcadpcm steps run on the .xwm
            // named next to it.
            if(args[0].StartsWith("-part1fuz"))
            {
                string PART1FUZ_InputAudio = args[1];
                // Cuts three characters and adds "xwm", so "C:\v\a.fuz" becomes "C:\v\a.xwm". The
                // steps below require that file to exist once FuzUnpack returns.
                string InputAudio = args[1].Remove(args[1].Length - 3) + "xwm";
                FuzUnpackerRepacker.FuzUnpackerRepacker.FuzUnpack(PART1FUZ_InputAudio);

                // Because InputAudio is built to end in "xwm", this check passes whenever args[1]
                // has a three-letter extension. The xwm is then always decoded to "a.wav".
                if (Path.GetExtension(InputAudio) == ".xwm")
                {
                    Process myProcess = new Process();
                    ProcessStartInfo psi1 = new ProcessStartInfo();
                    psi1.UseShellExecute = false;
                    psi1.CreateNoWindow = true;
                    psi1.FileName = AppDomain.CurrentDomain.BaseDirectory + "xWMAEncode.exe";
                    psi1.Arguments = '"' + InputAudio + '"' + " " + '"' + InputAudio.Remove(InputAudio.Length - 3) + "wav" + '"';
                    myProcess.StartInfo = psi1;
                    myProcess.Start();
                    myProcess.WaitForExit();
                }

                // From here on the branch mirrors mcadpcm mode, but with InputAudio (the .xwm
                // path) in place of the argument.
                Process myProcess2 = new Process();
                ProcessStartInfo psi2 = new ProcessStartInfo();
                psi2.UseShellExecute = false;
                psi2.CreateNoWindow = true;
                psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                psi2.Arguments = '"' + InputAudio.Remove(InputAudio.Length - 3) + "wav" + '"' + " " + '"' + InputAudio.Remove(InputAudio.Length - 3) + "wav" + '"';
                myProcess2.StartInfo = psi2;
                myProcess2.Start();
                myProcess2.WaitForExit();

                int mcadpcm_Channels;
                using (BinaryReader reader = new BinaryReader(File.OpenRead(InputAudio.Remove(InputAudio.Length - 3) + "wav")))
                {
                    // Channel count, read from the canonical WAVE offset as in the other modes.
                    reader.BaseStream.Position = 22; //Channels
                    mcadpcm_Channels = reader.ReadByte();
                    reader.Close();
                }

                // Mono: encode to .dsp, flip the header, rename to .adpcm, wrap in the 12-byte
                // header.
                if (mcadpcm_Channels == 1)
                {

                    psi2.UseShellExecute = false;
                    psi2.CreateNoWindow = true;
                    psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                    // "a.wav" in, "a.dsp" out, reusing the process and start info.
                    psi2.Arguments = '"' + InputAudio.Remove(InputAudio.Length - 3) + "wav" + '"' + " " + '"' + InputAudio.Remove(InputAudio.Length - 3) + "dsp" + '"';
                    myProcess2.StartInfo = psi2;
                    myProcess2.Start();
                    myProcess2.WaitForExit();


                    // The same 96-byte header flip as the mcadpcm mono path; the file must be at
                    // least 96 bytes long.
                    byte[] dsp_endianness_bytes = File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "dsp");
                    //Sample count

                    ReverseBytes(dsp_endianness_bytes, 0, 4);

                    //Nibble count

                    ReverseBytes(dsp_endianness_bytes, 4, 4);

                    //Play sample rate

                    ReverseBytes(dsp_endianness_bytes, 8, 4);

                    //Loop flag

                    ReverseBytes(dsp_endianness_bytes, 12, 4);

                    //Start address

                    ReverseBytes(dsp_endianness_bytes, 16, 4);

                    //End address

                    ReverseBytes(dsp_endianness_bytes, 20, 4);

                    //Current address

                    ReverseBytes(dsp_endianness_bytes, 24, 4);

                    //Sample Coefficients

                    ReverseBytes(dsp_endianness_bytes, 28, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness_bytes, 30, 2);
                    ReverseBytes(dsp_endianness_bytes, 32, 2);
                    ReverseBytes(dsp_endianness_bytes, 34, 2);
                    ReverseBytes(dsp_endianness_bytes, 36, 2);
                    ReverseBytes(dsp_endianness_bytes, 38, 2);
                    ReverseBytes(dsp_endianness_bytes, 40, 2);
                    ReverseBytes(dsp_endianness_bytes, 42, 2);
                    ReverseBytes(dsp_endianness_bytes, 44, 2);

                    ReverseBytes(dsp_endianness_bytes, 46, 2); // Yn2
                    ReverseBytes(dsp_endianness_bytes, 48, 2); // Yn1

                    //Loop Start Sample Coefficients

                    ReverseBytes(dsp_endianness_bytes, 50, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness_bytes, 52, 2);
                    ReverseBytes(dsp_endianness_bytes, 54, 2);
                    ReverseBytes(dsp_endianness_bytes, 56, 2);
                    ReverseBytes(dsp_endianness_bytes, 58, 2);
                    ReverseBytes(dsp_endianness_bytes, 60, 2);
                    ReverseBytes(dsp_endianness_bytes, 62, 2);
                    ReverseBytes(dsp_endianness_bytes, 64, 2);
                    ReverseBytes(dsp_endianness_bytes, 66, 2);

                    ReverseBytes(dsp_endianness_bytes, 68, 2); // Yn2
                    ReverseBytes(dsp_endianness_bytes, 70, 2); // Yn1

                    //Loop End Sample Coefficients

                    ReverseBytes(dsp_endianness_bytes, 72, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness_bytes, 74, 2);
                    ReverseBytes(dsp_endianness_bytes, 76, 2);
                    ReverseBytes(dsp_endianness_bytes, 78, 2);
                    ReverseBytes(dsp_endianness_bytes, 80, 2);
                    ReverseBytes(dsp_endianness_bytes, 82, 2);
                    ReverseBytes(dsp_endianness_bytes, 84, 2);
                    ReverseBytes(dsp_endianness_bytes, 86, 2);
                    ReverseBytes(dsp_endianness_bytes, 88, 2);

                    ReverseBytes(dsp_endianness_bytes, 90, 2); // Yn2
                    ReverseBytes(dsp_endianness_bytes, 92, 2); // Yn1

                    ReverseBytes(dsp_endianness_bytes, 94, 2); //Loop initial state?

                    File.WriteAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "dsp", dsp_endianness_bytes);
                    // Throws if "a.adpcm" already exists, which sends control to the outer catch.
                    File.Move(InputAudio.Remove(InputAudio.Length - 3) + "dsp", InputAudio.Remove(InputAudio.Length - 3) + "adpcm");

                    // Includes the .adpcm's 96-byte header, which is embedded with the data.
                    int mcadpcm_adpcmSize = File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "adpcm").Length;
                    // Same 12-byte layout as the mcadpcm mono path: count, mono_header, size,
                    // data.
                    using (FileStream fs = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(BitConverter.GetBytes(mcadpcm_Channels), 0, BitConverter.GetBytes(mcadpcm_Channels).Length);
                    }

                    using (FileStream fs2 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs2.Write(mono_header, 0, mono_header.Length);
                    }

                    using (FileStream fs3 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs3.Write(BitConverter.GetBytes(mcadpcm_adpcmSize), 0, BitConverter.GetBytes(mcadpcm_adpcmSize).Length);
                    }

                    using (FileStream fs4 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs4.Write(File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "adpcm"), 0, File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "adpcm").Length);
                    }


                    // Deletes the .adpcm, the decoded .wav and the unpacked .xwm. No shown step
                    // deletes the .fuz given in args[1].
                    try
                    {
                        File.Delete(InputAudio.Remove(InputAudio.Length - 3) + "adpcm");
                        File.Delete(InputAudio.Remove(InputAudio.Length - 3) + "wav");
                        File.Delete(InputAudio.Remove(InputAudio.Length - 3) + "xwm");
                    }
                    catch
                    {

                    }

                }
                // Stereo: split, encode each channel, then write the 20-byte header and both
                // blocks.
                if (mcadpcm_Channels == 2)
                {
                    var progressIndicator = new Action<Double>(value => Console.Write(""));
                    WavFileSplitter wfs = new WavFileSplitter(progressIndicator);
                    // Split output goes to the .xwm's directory plus "\error", with channel file
                    // names built from the .xwm's file name.
                    wfs.SplitWavFile(
                        InputAudio.Remove(InputAudio.Length - 3) + "wav",
                        Path.GetDirectoryName(InputAudio) + @"\error",
                        CancellationToken.None);

                    try
                    {
                        // The decoded combined .wav is removed once split.
                        File.Delete(InputAudio.Remove(InputAudio.Length - 3) + "wav");
                    }
                    catch
                    {


                    }




                    psi2.UseShellExecute = false;
                    psi2.CreateNoWindow = true;
                    psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                    // For "C:\v\a.xwm" the source is "C:\v\errora.CH01.wav" and the output is
                    // "C:\v\a.dsp".
                    psi2.Arguments = '"' + Path.GetDirectoryName(InputAudio) + @"\error" + Path.GetFileName(InputAudio).Remove(Path.GetFileName(InputAudio).Length - 4) + ".CH01.wav" + '"' + " " + '"' + InputAudio.Remove(InputAudio.Length - 3) + "dsp" + '"';
                    myProcess2.StartInfo = psi2;
                    myProcess2.Start();
                    myProcess2.WaitForExit();


                    psi2.UseShellExecute = false;
                    psi2.CreateNoWindow = true;
                    psi2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
                    // The second channel goes to "C:\v\a_2.dsp", a name built by cutting four
                    // characters.
                    psi2.Arguments = '"' + Path.GetDirectoryName(InputAudio) + @"\error" + Path.GetFileName(InputAudio).Remove(Path.GetFileName(InputAudio).Length - 4) + ".CH02.wav" + '"' + " " + '"' + InputAudio.Remove(InputAudio.Length - 4) + "_2.dsp" + '"';
                    myProcess2.StartInfo = psi2;
                    myProcess2.Start();
                    myProcess2.WaitForExit();


                    // Header flip for channel 1, identical to the other paths.
                    byte[] dsp_endianness1_bytes = File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "dsp");
                    //Sample count

                    ReverseBytes(dsp_endianness1_bytes, 0, 4);

                    //Nibble count

                    ReverseBytes(dsp_endianness1_bytes, 4, 4);

                    //Play sample rate

                    ReverseBytes(dsp_endianness1_bytes, 8, 4);

                    //Loop flag

                    ReverseBytes(dsp_endianness1_bytes, 12, 4);

                    //Start address

                    ReverseBytes(dsp_endianness1_bytes, 16, 4);

                    //End address

                    ReverseBytes(dsp_endianness1_bytes, 20, 4);

                    //Current address

                    ReverseBytes(dsp_endianness1_bytes, 24, 4);

                    //Sample Coefficients

                    ReverseBytes(dsp_endianness1_bytes, 28, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness1_bytes, 30, 2);
                    ReverseBytes(dsp_endianness1_bytes, 32, 2);
                    ReverseBytes(dsp_endianness1_bytes, 34, 2);
                    ReverseBytes(dsp_endianness1_bytes, 36, 2);
                    ReverseBytes(dsp_endianness1_bytes, 38, 2);
                    ReverseBytes(dsp_endianness1_bytes, 40, 2);
                    ReverseBytes(dsp_endianness1_bytes, 42, 2);
                    ReverseBytes(dsp_endianness1_bytes, 44, 2);

                    ReverseBytes(dsp_endianness1_bytes, 46, 2); // Yn2
                    ReverseBytes(dsp_endianness1_bytes, 48, 2); // Yn1

                    //Loop Start Sample Coefficients

                    ReverseBytes(dsp_endianness1_bytes, 50, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness1_bytes, 52, 2);
                    ReverseBytes(dsp_endianness1_bytes, 54, 2);
                    ReverseBytes(dsp_endianness1_bytes, 56, 2);
                    ReverseBytes(dsp_endianness1_bytes, 58, 2);
                    ReverseBytes(dsp_endianness1_bytes, 60, 2);
                    ReverseBytes(dsp_endianness1_bytes, 62, 2);
                    ReverseBytes(dsp_endianness1_bytes, 64, 2);
                    ReverseBytes(dsp_endianness1_bytes, 66, 2);

                    ReverseBytes(dsp_endianness1_bytes, 68, 2); // Yn2
                    ReverseBytes(dsp_endianness1_bytes, 70, 2); // Yn1

                    //Loop End Sample Coefficients

                    ReverseBytes(dsp_endianness1_bytes, 72, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness1_bytes, 74, 2);
                    ReverseBytes(dsp_endianness1_bytes, 76, 2);
                    ReverseBytes(dsp_endianness1_bytes, 78, 2);
                    ReverseBytes(dsp_endianness1_bytes, 80, 2);
                    ReverseBytes(dsp_endianness1_bytes, 82, 2);
                    ReverseBytes(dsp_endianness1_bytes, 84, 2);
                    ReverseBytes(dsp_endianness1_bytes, 86, 2);
                    ReverseBytes(dsp_endianness1_bytes, 88, 2);

                    ReverseBytes(dsp_endianness1_bytes, 90, 2); // Yn2
                    ReverseBytes(dsp_endianness1_bytes, 92, 2); // Yn1

                    ReverseBytes(dsp_endianness1_bytes, 94, 2); //Loop initial state?

                    File.WriteAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "dsp", dsp_endianness1_bytes);
                    // Channel 1 becomes "a.adpcm".
                    File.Move(InputAudio.Remove(InputAudio.Length - 3) + "dsp", InputAudio.Remove(InputAudio.Length - 3) + "adpcm");


                    // Header flip for channel 2, identical to channel 1.
                    byte[] dsp_endianness2_bytes = File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 4) + "_2.dsp");
                    //Sample count

                    ReverseBytes(dsp_endianness2_bytes, 0, 4);

                    //Nibble count

                    ReverseBytes(dsp_endianness2_bytes, 4, 4);

                    //Play sample rate

                    ReverseBytes(dsp_endianness2_bytes, 8, 4);

                    //Loop flag

                    ReverseBytes(dsp_endianness2_bytes, 12, 4);

                    //Start address

                    ReverseBytes(dsp_endianness2_bytes, 16, 4);

                    //End address

                    ReverseBytes(dsp_endianness2_bytes, 20, 4);

                    //Current address

                    ReverseBytes(dsp_endianness2_bytes, 24, 4);

                    //Sample Coefficients

                    ReverseBytes(dsp_endianness2_bytes, 28, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness2_bytes, 30, 2);
                    ReverseBytes(dsp_endianness2_bytes, 32, 2);
                    ReverseBytes(dsp_endianness2_bytes, 34, 2);
                    ReverseBytes(dsp_endianness2_bytes, 36, 2);
                    ReverseBytes(dsp_endianness2_bytes, 38, 2);
                    ReverseBytes(dsp_endianness2_bytes, 40, 2);
                    ReverseBytes(dsp_endianness2_bytes, 42, 2);
                    ReverseBytes(dsp_endianness2_bytes, 44, 2);

                    ReverseBytes(dsp_endianness2_bytes, 46, 2); // Yn2
                    ReverseBytes(dsp_endianness2_bytes, 48, 2); // Yn1

                    //Loop Start Sample Coefficients

                    ReverseBytes(dsp_endianness2_bytes, 50, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness2_bytes, 52, 2);
                    ReverseBytes(dsp_endianness2_bytes, 54, 2);
                    ReverseBytes(dsp_endianness2_bytes, 56, 2);
                    ReverseBytes(dsp_endianness2_bytes, 58, 2);
                    ReverseBytes(dsp_endianness2_bytes, 60, 2);
                    ReverseBytes(dsp_endianness2_bytes, 62, 2);
                    ReverseBytes(dsp_endianness2_bytes, 64, 2);
                    ReverseBytes(dsp_endianness2_bytes, 66, 2);

                    ReverseBytes(dsp_endianness2_bytes, 68, 2); // Yn2
                    ReverseBytes(dsp_endianness2_bytes, 70, 2); // Yn1

                    //Loop End Sample Coefficients

                    ReverseBytes(dsp_endianness2_bytes, 72, 2); //Predictor Scale
                    ReverseBytes(dsp_endianness2_bytes, 74, 2);
                    ReverseBytes(dsp_endianness2_bytes, 76, 2);
                    ReverseBytes(dsp_endianness2_bytes, 78, 2);
                    ReverseBytes(dsp_endianness2_bytes, 80, 2);
                    ReverseBytes(dsp_endianness2_bytes, 82, 2);
                    ReverseBytes(dsp_endianness2_bytes, 84, 2);
                    ReverseBytes(dsp_endianness2_bytes, 86, 2);
                    ReverseBytes(dsp_endianness2_bytes, 88, 2);

                    ReverseBytes(dsp_endianness2_bytes, 90, 2); // Yn2
                    ReverseBytes(dsp_endianness2_bytes, 92, 2); // Yn1

                    ReverseBytes(dsp_endianness2_bytes, 94, 2); //Loop initial state?

                    File.WriteAllBytes(InputAudio.Remove(InputAudio.Length - 4) + "_2.dsp", dsp_endianness2_bytes);
                    // Channel 2 becomes "a_2.adpcm".
                    File.Move(InputAudio.Remove(InputAudio.Length - 4) + "_2.dsp", InputAudio.Remove(InputAudio.Length - 4) + "_2.adpcm");

                    // The channel wavs are deleted only after both encodes have finished.
                    try
                    {
                        File.Delete(Path.GetDirectoryName(InputAudio) + @"\error" + Path.GetFileName(InputAudio).Remove(Path.GetFileName(InputAudio).Length - 4) + ".CH01.wav");
                        File.Delete(Path.GetDirectoryName(InputAudio) + @"\error" + Path.GetFileName(InputAudio).Remove(Path.GetFileName(InputAudio).Length - 4) + ".CH02.wav");
                    }
                    catch
                    {

                    }


                    // Both sizes include each file's 96-byte header.
                    int mcadpcm_adpcm1Size = File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "adpcm").Length;
                    int mcadpcm_adpcm2Size = File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 4) + "_2.adpcm").Length;

                    // Count, stereo_header, size 1, offset 2, size 2, then both blocks.
                    using (FileStream fs = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(BitConverter.GetBytes(mcadpcm_Channels), 0, BitConverter.GetBytes(mcadpcm_Channels).Length);
                    }

                    using (FileStream fs2 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs2.Write(stereo_header, 0, stereo_header.Length);
                    }

                    using (FileStream fs3 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs3.Write(BitConverter.GetBytes(mcadpcm_adpcm1Size), 0, BitConverter.GetBytes(mcadpcm_adpcm1Size).Length);
                    }

                    // Equals mcadpcm_adpcm1Size + 20. Example: a 3000-byte first block gives 3020,
                    // where the second block begins.
                    int mcadpcm_adpcm2Offset = File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "adpcm").Length + 20;

                    using (FileStream fs4 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs4.Write(BitConverter.GetBytes(mcadpcm_adpcm2Offset), 0, BitConverter.GetBytes(mcadpcm_adpcm2Offset).Length);
                    }

                    using (FileStream fs5 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        fs5.Write(BitConverter.GetBytes(mcadpcm_adpcm2Size), 0, BitConverter.GetBytes(mcadpcm_adpcm2Size).Length);
                    }

                    using (FileStream fs6 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        // Block 1 starts at byte 20.
                        fs6.Write(File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "adpcm"), 0, File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 3) + "adpcm").Length);
                    }

                    using (FileStream fs7 = new FileStream(InputAudio.Remove(InputAudio.Length - 3) + "mcadpcm", FileMode.Append))
                    {
                        // Block 2 follows immediately, at the offset written above.
                        fs7.Write(File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 4) + "_2.adpcm"), 0, File.ReadAllBytes(InputAudio.Remove(InputAudio.Length - 4) + "_2.adpcm").Length);
                    }

                    // Removes both .adpcm files and the unpacked .xwm. The .fuz is not touched
                    // here.
                    try
                    {
                        File.Delete(InputAudio.Remove(InputAudio.Length - 3) + "adpcm");
                        File.Delete(InputAudio.Remove(InputAudio.Length - 4) + "_2.adpcm");
                        File.Delete(InputAudio);
                    }
                    catch
                    {

                    }
                }
                // Only the message is printed. The decoded .wav and the .xwm stay on disk.
                if (mcadpcm_Channels >= 3)
                {
                    Console.WriteLine("ERROR: The audio file " + '"' + InputAudio + '"' + " appears to have more than 3 channels, currently 3 channel wavs are not supported. To fix this please lower the channels to 1 (mono) or 2 (stereo).");
                }
            }

            // Exact match, so "-help" must be the whole first argument. It needs no input path.
            if(args[0] == "-help")
                {
                // Lists the modes and the accepted input types.
                Console.WriteLine("Skyrim NX Audio/Voice Dialog Converter Beta v1.3.2" + Environment.NewLine + Environment.NewLine + "Usage: " + '"' +"Skyim NX Audio-Voice Dialog Converter.exe" + " -<format> <inputaudio>" + '"' + Environment.NewLine + Environment.NewLine + "Acceptable Formats:" + Environment.NewLine + "mcadpcm" + Environment.NewLine + "mcwav" + Environment.NewLine + "fuz (Partially)" + Environment.NewLine + Environment.NewLine + "Acceptable Input Audio:" + Environment.NewLine + "wav"  +Environment.NewLine + "xwm"  +Environment.NewLine + "fuz");
                }
            
            // Exact match, like "-help". Prints the credits text and reads no further arguments.
            if(args[0] == "-credits")
                {
                Console.WriteLine("Skyrim NX Audio/Voice Dialog Converter Beta v1.3.2 Credits:" + Environment.NewLine + Environment.NewLine + "elsabex - Coded " + '"' + "Skyim NX Audio-Voice Dialog Converter.exe" + '"' + " and researched mcwav/mcadpcm/fuz file formats." + Environment.NewLine + Environment.NewLine + "Obnozo - Documenting the mcwav/mcadpcm header." + Environment.NewLine + Environment.NewLine + "draravik - Providing easy code to split channels in a wav." + Environment.NewLine + Environment.NewLine + "Normemex - Coded " +'"'+ "VGAudioCli.exe" +'"'+ " which is used to convert wav into dsp-adpcm." + Environment.NewLine + Environment.NewLine + "Renvotia - Reverse engineered the special Nintendo Switch Skyrim fuz format and explained it to me.");
                }
        }
        catch(Exception ex)
        {
                // Catches everything not handled inside a branch and prints the message and stack
                // trace. Intermediate files written before the failure are left on disk.
                Console.WriteLine("Unkown Error");
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);


            }


    }



    /// <summary>
    /// Reverses array[startIndex] through array[startIndex + count - 1] in place and leaves the
    /// rest unchanged. Example: bytes 11 22 33 44 at startIndex 8 with count 4 become 44 33 22 11.
    /// A count of 0 changes nothing. A range past the end of the array throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static void ReverseBytes(byte[] array, int startIndex, int count)
    {
            //reversing the array

            byte[] newArray = new byte[count];

        // The first pass fills a scratch buffer from the far end of the range, so no source byte
        // is overwritten before it has been read.
        for (int i = 0; i < count; i++)
        {
            // For i = 0 this reads the last byte of the range. For count 4 at startIndex 8, i = 0
            // reads index 11 and i = 3 reads index 8.
            newArray[i] = array[startIndex + count - i - 1];
        }

        // The second pass copies the reversed bytes back over the same range.
        for (int i = 0; i < count; i++)
        {
            array[startIndex + i] = newArray[i];
        }
    }



    }

}
