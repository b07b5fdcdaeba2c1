/*
 * Runs MonitorApp end to end against a scripted tracker, and checks its serial-port lookup. The
 * first test writes a replies file and starts the tracker script on it. It waits for the script's
 * first output line, then launches the monitor, collects all of its output and checks that the
 * expected lines appear in order. The second test checks that the lookup returns null for a device
 * name that no entry holds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace MonitorApp.Tests
{
    // Needs root and python3: stubs/tracker.py plays the tracker under /dev/serial/by-id.
    public class MonitorTests
    {
        [Fact]
        public async Task MonitorPrintsEachReplyAndEndsWhenTheTrackerCloses()
        {
            string replies = Path.GetTempFileName();
            File.WriteAllLines(replies, new[]
            {
                RastreamentoTests.Reply("861234567890123", "-23.5505", "-46.6333"),
                "#861234567890789;13-12-2026 15:30:02",
                "",
                RastreamentoTests.Reply("861234567890456", "-22.9068", "-43.1729"),
            });
            var tracker = Process.Start(new ProcessStartInfo("python3", $"tracker.py {replies}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            });
            Process monitor = null;
            try
            {
                // Blocks until the tracker prints its first line, so the monitor is not started
                // before the tracker is ready.
                Assert.NotNull(tracker.StandardOutput.ReadLine());
                var start = new ProcessStartInfo("dotnet", "MonitorApp.dll")
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardOutput = true,
                };
                // Pins the monitor's locale so that its decimal points and English exception
                // messages match the expected strings.
                start.Environment["LC_ALL"] = "C";
                monitor = Process.Start(start);
                // Reading starts before WaitForExit so that a full stdout pipe cannot stall the
                // monitor and make the wait time out.
                var reading = monitor.StandardOutput.ReadToEndAsync();
                Assert.True(monitor.WaitForExit(30000), "the monitor did not end by itself");
                string output = await reading;

                int at = 0;
                // The short second reply and the empty third line are expected to appear as these
                // two exception messages, between the two good replies.
                foreach (string expected in new[]
                {
                    "Porta serial aberta no modo 'free-running'.",
                    "861234567890123 - 13-12-2026 15:30:00 - -23.5505, -46.6333",
                    "Index was outside the bounds of the array.",
                    "Object reference not set to an instance of an object.",
                    "861234567890456 - 13-12-2026 15:30:00 - -22.9068, -43.1729",
                    "Erro: ",
                    "Porta serial fechada.",
                })
                {
                    // Each search starts from the previous match's position, so a line found
                    // earlier in the output than the one before it fails the test.
                    at = output.IndexOf(expected, at);
                    Assert.True(at >= 0, $"'{expected}' missing or out of order in:\n{output}");
                }
            }
            finally
            {
                // Runs whether or not an assertion failed.
                monitor?.Kill();
                tracker.Kill();
                File.Delete(replies);
            }
        }

        [Fact]
        public void FindSerialPortByNameReturnsNullWhenNoEntryHoldsTheName()
        {
            // Makes sure the by-id directory exists, so the lookup has a directory to scan.
            Directory.CreateDirectory("/dev/serial/by-id");

            Assert.Null(Program.FindSerialPortByName("usb_No_Such_Device"));
        }
    }
}
