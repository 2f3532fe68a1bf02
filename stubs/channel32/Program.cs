// A stand-in launcher for channel32.exe (ffmpeg): runs Debian's /usr/bin/ffmpeg with the same arguments and passes the three standard streams through.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Channel32
{
    static class Program
    {
        const string FFMPEG = "/usr/bin/ffmpeg";

        static int Main(string[] args)
        {
            Process p = new Process();
            p.StartInfo.FileName = FFMPEG;
            p.StartInfo.Arguments = string.Join(" ", args.Select(Quote));
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.Start();

            Stream stdin = p.StandardInput.BaseStream;
            Thread input = new Thread(() => { Copy(Console.OpenStandardInput(), stdin); try { stdin.Close(); } catch (Exception) { } });
            input.IsBackground = true;
            input.Start();

            Thread output = new Thread(() => { if (!Copy(p.StandardOutput.BaseStream, Console.OpenStandardOutput())) { try { p.Kill(); } catch (Exception) { } } });
            Thread error = new Thread(() => Copy(p.StandardError.BaseStream, Console.OpenStandardError()));
            output.Start();
            error.Start();

            p.WaitForExit();
            output.Join();
            error.Join();

            int code = p.ExitCode;
            Environment.Exit(code);
            return code;
        }

        // Each argument in double quotes, so the runtime's shell-like split hands ffmpeg the same strings.
        static string Quote(string arg)
        {
            string escaped = arg.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");
            return "\"" + escaped + "\"";
        }

        static bool Copy(Stream from, Stream to)
        {
            byte[] buffer = new byte[65536];
            int length;

            try
            {
                while ((length = from.Read(buffer, 0, buffer.Length)) > 0)
                {
                    to.Write(buffer, 0, length);
                    to.Flush();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
