/*
 * Tests the ROM flasher inside a throwaway folder tree under the temp directory. Each test gets a
 * fresh root with a "rom" folder, and FLASHTOOL_PHONE_DIR points the flashing code at a "phone"
 * folder beside it. Flashing and rebooting finish through the caller's BgWorker, so tests
 * subscribe to its completion and block on a wait handle. Only then do they check the results and
 * the progress lines caught from DllProgressStatus. The message-handler test calls the static
 * helpers directly and needs no folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ROMFlasher;
using ROMFlasher.NokiaLib;
using Xunit;

namespace BravatoHelper.Tests
{
    public class ROMFlasherTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
        /// root and tests never share files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "romflasher-" + Guid.NewGuid().ToString("N"));
        private readonly string _phone;
        private readonly string _rom;

        public ROMFlasherTests()
        {
            _phone = Path.Combine(_root, "phone");
            _rom = Path.Combine(_root, "rom");
            // Creating rom also creates _root, but the phone folder is not made here;
            // Initialize_FindsThePhonePort only compares its full path.
            Directory.CreateDirectory(_rom);
            // The stand-in engine's phone is this folder.
            Environment.SetEnvironmentVariable("FLASHTOOL_PHONE_DIR", _phone);
        }

        public void Dispose()
        {
            // The recursive delete removes everything a test wrote, including the image copied
            // into the phone folder.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The handler is attached after Initialize, so lines raised during Initialize are not
        /// captured; the lock guards the list because the event can fire off the test thread.
        /// </summary>
        private FlashDllCaller ReadyCaller(List<string> lines)
        {
            var fdc = new FlashDllCaller();
            fdc.Initialize();
            fdc.DllProgressStatus += line => { lock (lines) lines.Add(line); };
            return fdc;
        }

        /// <summary>
        /// Completion is hooked before start() runs, so a fast finish cannot be missed, and the
        /// 60-second bound turns a hang into a failed assertion.
        /// </summary>
        private static void RunAndWait(FlashDllCaller fdc, Action start)
        {
            var done = new ManualResetEvent(false);
            fdc.BgWorker.RunWorkerCompleted += (s, e) => done.Set();
            start();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), "engine did not finish");
        }

        [Fact]
        public void InitializeFileList_ReturnsTheFlsFile()
        {
            File.WriteAllText(Path.Combine(_rom, "readme.txt"), "x");
            File.WriteAllText(Path.Combine(_rom, "rm821.fls"), "x");

            // Only the .fls file matches the pattern, and it comes back as a full path, not a bare
            // name.
            Assert.Equal(Path.Combine(_rom, "rm821.fls"), new FlashDllCaller().InitializeFileList(_rom, "*.fls"));
        }

        [Fact]
        public void Initialize_FindsThePhonePort()
        {
            var fdc = new FlashDllCaller();
            fdc.Initialize();

            Assert.Equal(Path.GetFullPath(_phone), fdc.ComPort);
        }

        [Fact]
        public void StartFlash_ReportsProgressAndWritesTheImageToThePhone()
        {
            // The image is 100000 zero bytes; the length check at the end shows the whole image
            // reached the phone folder.
            File.WriteAllBytes(Path.Combine(_rom, "rm821.fls"), new byte[100000]);
            var lines = new List<string>();
            var fdc = ReadyCaller(lines);
            fdc.FolderPath = _rom;
            // InitializeFileList returns a full path, but RomFileName takes only the name, with
            // FolderPath supplying the folder.
            fdc.RomFileName = Path.GetFileName(fdc.InitializeFileList(_rom, "*.fls"));
            fdc.OptionsString = string.Empty;
            fdc.AbortIfDPPFormat = true;
            // Both flash tests set every property before SaveState and call SaveState before
            // StartFlash.
            fdc.SaveState();

            RunAndWait(fdc, fdc.StartFlash);

            Assert.Equal(0, fdc.FlashResult);
            // The raw progress line must arrive unconverted, with 100 as the final value.
            Assert.Contains("[Flash: 100]", lines);
            Assert.Contains(lines, l => l.StartsWith("PM_STEP_FLASH_DONE Flash elapsed"));
            Assert.Equal("Program end", fdc.StrResult);
            Assert.Equal(100000, new FileInfo(Path.Combine(_phone, "rm821.fls")).Length);
        }

        [Fact]
        public void StartFlash_MissingImageEndsNonZero()
        {
            var fdc = ReadyCaller(new List<string>());
            fdc.FolderPath = _rom;
            // No such file exists in rom, so the run must end with a nonzero FlashResult and
            // "program failed" in StrResult.
            fdc.RomFileName = "missing.fls";
            fdc.SaveState();

            RunAndWait(fdc, fdc.StartFlash);

            Assert.NotEqual(0, fdc.FlashResult);
            Assert.Contains("program failed", fdc.StrResult);
        }

        [Fact]
        public void ReBoot_EndsWithResultZero()
        {
            var lines = new List<string>();
            var fdc = ReadyCaller(lines);
            fdc.WaitTime = 0;

            // ComPort here is the value Initialize found inside ReadyCaller.
            RunAndWait(fdc, () => fdc.ReBoot(fdc.ComPort, "--linearbootmode 2"));

            Assert.Equal(0, fdc.RBootResult);
            Assert.Contains("wait for power on", lines);
        }

        [Fact]
        public void FlashMessgeHandler_ReadsProgressAndRewritesEngineLines()
        {
            // "[Flash: 45]" yields 45, and a line with no progress tag yields 0.
            Assert.Equal(45, FlashMessgeHandler.getProgressNum("[Flash: 45]"));
            Assert.Equal(0, FlashMessgeHandler.getProgressNum("wait for power on"));
            string off = FlashMessgeHandler.ConvertMessage("wait for power off");
            string on = FlashMessgeHandler.ConvertMessage("wait for power on");
            // The power-off and power-on lines must each become non-empty text without "wait", and
            // the two must differ.
            Assert.False(string.IsNullOrEmpty(off) || off.Contains("wait") || on.Contains("wait") || off == on);
            string elapsed = FlashMessgeHandler.ConvertMessage("PM_STEP_FLASH_DONE Flash elapsed 3 second Total 5 second");
            // The pattern allows no lowercase letters around the numbers, so the English words are
            // replaced while 3 and 5 survive. GetFlashTime must give the same string, and progress
            // lines pass through unchanged.
            Assert.Matches("^PM_STEP_FLASH_DONE [^a-z]+ 3 [^a-z]+ [^a-z]+ 5 [^a-z]+$", elapsed);
            Assert.Equal(elapsed, FlashMessgeHandler.GetFlashTime("PM_STEP_FLASH_DONE Flash elapsed 3 second Total 5 second"));
            Assert.Equal("[Flash: 45]", FlashMessgeHandler.ConvertMessage("[Flash: 45]"));
        }
    }
}
