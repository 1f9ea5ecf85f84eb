/*
 * Splits a FUZ container into its lip-sync and audio parts, and joins the two back together. The
 * container is a 12-byte header whose last four bytes give the lip-sync length, followed by the
 * lip-sync bytes and then the audio. FuzUnpack writes .lip and .xwm files beside the input and
 * then deletes it. FuzPack writes a .fuz file beside the lip file and then deletes the lip file.
 */
using System;
using System.IO;
using System.Text;

namespace FuzUnpackerRepacker
{
    public class FuzUnpackerRepacker
    {
        public static void FuzUnpack(String fuzpath)
        {
            try
            {
                Int32 audiooffset;
                using (BinaryReader readerfuz = new BinaryReader(File.OpenRead(fuzpath)))
                {
                    readerfuz.BaseStream.Position = 8;
                    // The lip-sync length is read from byte 8, and adding 12 skips the header, so
                    // a length of 100 puts the audio at byte 112.
                    audiooffset = readerfuz.ReadInt32() + 12;
                    readerfuz.Close();
                }

                using (FileStream filestreamfuz = new FileStream(fuzpath, FileMode.Open, FileAccess.Read))
                {
                    Byte[] fuzbytearray = new Byte[audiooffset];

                    // The whole file is read into memory, and the audio bytes are written from this copy.
                    Byte[] filearray = File.ReadAllBytes(fuzpath);
                    Int32 filelen = filearray.Length;
                    Int32 count = audiooffset;
                    Int32 num = 0;
                    // Stream.Read may return fewer bytes than asked for, so the loop keeps reading
                    // until the header and lip-sync block are filled or the stream ends.
                    while (count > 0)
                    {
                        Int32 n = filestreamfuz.Read(fuzbytearray, num, count);
                        if (n == 0)
                            break;
                        num += n;
                        count -= n;
                    }
                    count = fuzbytearray.Length;
                    filestreamfuz.Close();
                    // Dropping the last three characters keeps the dot, so song.fuz becomes
                    // song.lip.
                    using (FileStream filestreamlip = new FileStream(fuzpath.Remove(fuzpath.Length - 3) + "lip", FileMode.Create, FileAccess.Write))
                    {
                        // Skips the 12 header bytes, so with a length of 100, bytes 12 to 111 are
                        // written.
                        filestreamlip.Write(fuzbytearray, 12, count - 12);
                    }

                    using (FileStream filestreamaudio = new FileStream(fuzpath.Remove(fuzpath.Length - 3) + "xwm", FileMode.Create, FileAccess.Write))
                    {
                        // The audio is everything after the lip-sync block, taken from the full
                        // in-memory copy.
                        filestreamaudio.Write(filearray, count, filelen - count);
                    }
                    // The original is deleted only once both outputs are written.
                    File.Delete(fuzpath);
                }
            }
            catch
            {
                throw;
            }
        }

        public static void FuzPack(String lippath, String audiopath)
        {
            try
            {
                Byte[] audiofull = File.ReadAllBytes(audiopath);
                Byte[] lipfull = File.ReadAllBytes(lippath);
                // Strips the last three characters of the lip path and appends "fuz". The 12-byte
                // header that FuzUnpack reads (magic, version, lip-sync length) comes first.
                using (FileStream filestreamfuz = new FileStream(lippath.Remove(lippath.Length - 3) + "fuz", FileMode.CreateNew))
                {
                    filestreamfuz.Write(Encoding.ASCII.GetBytes("FUZE"), 0, 4);
                    // BitConverter writes the version and length fields in the machine's byte
                    // order.
                    filestreamfuz.Write(BitConverter.GetBytes(1), 0, 4);
                    // FuzUnpack reads this length back to find where the audio begins.
                    filestreamfuz.Write(BitConverter.GetBytes(lipfull.Length), 0, 4);
                    filestreamfuz.Write(lipfull, 0, lipfull.Length);
                    filestreamfuz.Write(audiofull, 0, audiofull.Length);
                }
                File.Delete(lippath);
                File.Delete(lippath.Remove(lippath.Length - 3) + "audio");
            }

            catch
            {
                throw;
            }
        }
    }
}
