/*
 * Tests the logging class against its real log file in the roaming application-data folder and
 * reads lines back from it. The constructor empties that folder before each test, so no test sees
 * files left by another. The tests cover each overload's UTC timestamp prefix, the startup block,
 * size-based rotation with archive pruning, and the dialog shown when writing fails.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace JaldaRel.Utils.Tests
{
    // One class for all tests: Logs caches its log path once per process.
    public class LogsTests
    {
        private static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "braveBex", "Outlook Folder Backup");
        private static readonly string LogFile = Path.Combine(Dir, "FullLogs.log");

        public LogsTests()
        {
            // CreateDirectory comes first so that GetFiles does not throw on a machine without the
            // folder.
            Directory.CreateDirectory(Dir);
            foreach (string file in Directory.GetFiles(Dir))
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LogAppendsUtcTimestampedLineForEachOverload()
        {
            Logs.Log("plain {not a format}");
            Logs.Log("{0} and {1}", "one", 2);
            Logs.Log(new InvalidOperationException("boom"));

            string[] lines = File.ReadAllLines(LogFile);
            // Substring(19) removes the 19-character "yyyy-MM-dd HH:mm:ss" prefix. The braces in
            // the first message show that the one-argument overload does not format its text.
            Assert.Equal(new[] { " => plain {not a format}", " => one and 2", " => System.InvalidOperationException: boom" }, lines.Select(l => l.Substring(19)));
            DateTime written = DateTime.ParseExact(lines[0].Substring(0, 19), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // A local-time stamp would fall outside this one-minute window wherever the zone
            // offset is nonzero.
            Assert.InRange(DateTime.UtcNow - written, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void StartupLogWritesStartupBlock()
        {
            Logs.StartupLog();

            string[] lines = File.ReadAllLines(LogFile);
            Assert.EndsWith(" => Startup: ", lines[0]);
            Assert.Equal("Lib version: " + typeof(Logs).Assembly.GetName().Version, lines[1]);
            Assert.Equal("OS info: " + Environment.OSVersion, lines[2]);
            Assert.Equal("Outlook x64: " + (Environment.Is64BitProcess ? "yes" : "no"), lines[3]);
            Assert.Equal("x64 bit: " + (Environment.Is64BitOperatingSystem ? "yes" : "no"), lines[4]);
        }

        [Fact]
        public void LogOverLimitIsRotatedAndOnlyNewestArchiveKept()
        {
            File.WriteAllText(LogFile + "_old_20000101000000", "older");
            File.WriteAllText(LogFile + "_old_20010101000000", "old");
            // At exactly 1048576 bytes, the next write still appends. Only the write after it
            // rotates the file.
            File.WriteAllText(LogFile, new string('x', 1048576));

            Logs.Log("at limit");
            Assert.Equal(2, Directory.GetFiles(Dir, "FullLogs.log_old*").Length);
            Assert.EndsWith(" => at limit", File.ReadAllLines(LogFile).Last());

            Logs.Log("fresh");
            Assert.EndsWith(" => fresh", File.ReadAllLines(LogFile).Single());
            string[] archives = Directory.GetFiles(Dir, "FullLogs.log_old*");
            // Polls up to 50 × 100 ms for the older archive to disappear.
            for (int i = 0; i < 50 && archives.Length > 1; i++)
            {
                System.Threading.Thread.Sleep(100);
                archives = Directory.GetFiles(Dir, "FullLogs.log_old*");
            }
            // The remaining archive holds the 1048576 filler bytes plus the "at limit" line.
            Assert.True(new FileInfo(Assert.Single(archives)).Length > 1048576);
        }

        [Fact]
        public void UnwritableLogShowsDialogInsteadOfThrowing()
        {
            Directory.CreateDirectory(LogFile);
            bool shown = false;
            // A directory at the log path makes the write fail. This timer ticks only while a
            // message loop runs, such as a dialog's, and closing the form lets Log return.
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                if (Application.OpenForms.Count > 0)
                {
                    shown = true;
                    Application.OpenForms[0].Close();
                }
            };
            try
            {
                timer.Start();
                Logs.Log("lost");
            }
            finally
            {
                timer.Stop();
                // Deleted in finally so that later tests can write the log again.
                Directory.Delete(LogFile);
            }
            Assert.True(shown);
        }
    }
}
