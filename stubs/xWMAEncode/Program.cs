// Stand-in for xWMAEncode.exe, the Windows-only xWMA tool that the converter starts from its own folder:
// "in.xwm" "out.wav" hands the decoding on to ffmpeg and exits with ffmpeg's exit code.
using System;
using System.Diagnostics;

namespace xWMAEncode
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: xWMAEncode.exe <input.xwm> <output.wav>");
                return 1;
            }
            ProcessStartInfo psi = new ProcessStartInfo("ffmpeg", "-y -i \"" + args[0] + "\" -c:a pcm_s16le \"" + args[1] + "\"");
            psi.UseShellExecute = false;
            using (Process ffmpeg = Process.Start(psi))
            {
                ffmpeg.WaitForExit();
                return ffmpeg.ExitCode;
            }
        }
    }
}
