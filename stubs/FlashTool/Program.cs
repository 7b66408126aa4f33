// Stand-in for the phone flashing engine (the outside console program ROMFlasher's FlashDllCaller runs).
// The phone is a folder: FLASHTOOL_PHONE_DIR, or "Phone" beside this exe. Its port is that folder's path.
//   FlashTool list                          prints "<port>\t<description>" for the phone
//   FlashTool reboot <port> [options]       reboots it
//   FlashTool flash <port> <image> [options] copies the image into the phone's folder
// Options (--linearbootmode N, --abortifdppformat, ...) are accepted and have no effect on the stand-in.
// Exit code 0 on success, non-zero on failure (the failure is printed as "program failed: ...").
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace FlashTool
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var watch = Stopwatch.StartNew();
            string command = args.Length > 0 ? args[0] : "";
            if (command == "list")
            {
                string phone = Environment.GetEnvironmentVariable("FLASHTOOL_PHONE_DIR");
                if (string.IsNullOrEmpty(phone))
                {
                    phone = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Phone");
                }
                // The stand-in phone is always attached: its folder is made on first use.
                Directory.CreateDirectory(phone);
                Console.WriteLine("{0}\tStand-in phone", Path.GetFullPath(phone));
                return 0;
            }
            if ((command != "reboot" && command != "flash") || args.Length < (command == "flash" ? 3 : 2))
            {
                return Fail(1, "usage: FlashTool list | reboot <port> [options] | flash <port> <image> [options]");
            }
            string port = args[1];
            if (!Directory.Exists(port))
            {
                return Fail(2, "no phone on port " + port);
            }
            if (command == "reboot")
            {
                Console.WriteLine("wait for power off");
                Thread.Sleep(200);
                Console.WriteLine("wait for power on");
                Thread.Sleep(200);
                Console.WriteLine("Program end");
                return 0;
            }

            string image = args[2];
            if (!File.Exists(image))
            {
                return Fail(3, "image not found " + image);
            }
            var flashWatch = Stopwatch.StartNew();
            using (var source = File.OpenRead(image))
            using (var target = File.Create(Path.Combine(port, Path.GetFileName(image))))
            {
                var buffer = new byte[Math.Max(source.Length / 20, 4096)];
                long done = 0;
                int read;
                Console.WriteLine("[Flash: 0]");
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    target.Write(buffer, 0, read);
                    done += read;
                    Console.WriteLine("[Flash: {0}]", done * 100 / source.Length);
                }
            }
            Console.WriteLine("PM_STEP_FLASH_DONE Flash elapsed {0} second Total {1} second",
                (int)flashWatch.Elapsed.TotalSeconds, (int)watch.Elapsed.TotalSeconds);
            Console.WriteLine("Program end");
            return 0;
        }

        private static int Fail(int code, string reason)
        {
            Console.WriteLine("program failed: " + reason);
            return code;
        }
    }
}
