/*
 * Runs ehshell.exe under mono with the add-in's type name and checks what the process leaves
 * behind. Start sets HOME and XDG_DATA_HOME, sets or clears HuluDesktopPath, and returns the exit
 * code, standard output (where the host prints the final PlayRate), standard error (the desktop
 * calls the tests match), elapsed time and home. Two tests share one lazily started run with the
 * player path, while the failure test starts its own runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace HuluLauncher.Tests
{
    // Each test runs the add-in as a user starts it: the ehshell stand-in host, from the build
    // output, with its own HOME.
    public class LaunchTests
    {
        private class Run
        {
            public int ExitCode;
            public string Output;
            public string DesktopCalls;
            public TimeSpan Elapsed;
            public string Home;
        }

        private static readonly string OutputFolder = AppContext.BaseDirectory;

        /// <summary>
        /// Lazy makes the run with the player happen once per test process, however many tests read
        /// it.
        /// </summary>
        private static readonly Lazy<Run> LaunchWithPlayer = new Lazy<Run>(() => Start(Path.Combine(OutputFolder, "HuluDesktop"), null));

        private static Run Start(string huluDesktopPath, string home)
        {
            // A null home gets a fresh random folder under the temp path; passing one in reuses
            // it, log included.
            home = home ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(OutputFolder, "ehshell.exe") + "\" \"HuluLauncher.MyAddIn, HuluLauncher\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
            // Removed first so an inherited value cannot reach the host when the caller passes
            // null.
            info.EnvironmentVariables.Remove("HuluDesktopPath");
            if (huluDesktopPath != null)
            {
                info.EnvironmentVariables["HuluDesktopPath"] = huluDesktopPath;
            }

            Stopwatch clock = Stopwatch.StartNew();
            using (Process host = Process.Start(info))
            {
                // Standard output is read asynchronously while standard error is read to the end,
                // so neither pipe can fill and stall the host.
                Task<string> output = host.StandardOutput.ReadToEndAsync();
                string desktopCalls = host.StandardError.ReadToEnd();
                host.WaitForExit();
                return new Run { ExitCode = host.ExitCode, Output = output.Result, DesktopCalls = desktopCalls, Elapsed = clock.Elapsed, Home = home };
            }
        }

        [Fact]
        public void LaunchPausesPlaybackRunsThePlayerAndRestoresMediaCenter()
        {
            Run run = LaunchWithPlayer.Value;

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("PlayRate 0", run.Output);
            // The player maximised, Media Center minimised, the player brought forward; then Media
            // Center maximised and brought forward, and Alt pressed and released.
            Assert.Matches(new Regex(@"SendMessage\(0x0, 0x112, 0xf030, 0x0\)\s+SendMessage\(0x0, 0x112, 0xf020, 0x0\)\s+SetForegroundWindow\(0x0\)"
                + @"[\s\S]*SendMessage\(0x0, 0x112, 0xf030, 0x0\)\s+SetForegroundWindow\(0x0\)[\s\S]*keybd_event\(0x12, 0x0\)\s+keybd_event\(0x12, 0x2\)"), run.DesktopCalls);
            Assert.Empty(Process.GetProcessesByName("HuluDesktop"));
        }

        [Fact]
        public void WatchClosesThePlayerOnceMediaCenterIsInFront()
        {
            Run run = LaunchWithPlayer.Value;

            // The player would stay up for a minute unless the watch closed it.
            Assert.Contains("GetForegroundWindow() = 0x0", run.DesktopCalls);
            Assert.True(run.Elapsed < TimeSpan.FromSeconds(30), "the run took " + run.Elapsed);
        }

        [Fact]
        public void FailuresAreAppendedToTheLogAndRethrown()
        {
            Run first = Start(null, null);
            // The second run reuses the first run's home, so a log holding two null messages shows
            // that the second failure was appended and did not overwrite the first.
            Run second = Start(null, first.Home);

            Assert.NotEqual(0, first.ExitCode);
            Assert.NotEqual(0, second.ExitCode);
            string log = File.ReadAllText(Path.Combine(first.Home, ".local", "share", "HuluLauncher", "logfile.txt"));
            Assert.Equal(2, Regex.Matches(log, "Value cannot be null").Count);
            Assert.Contains("mscorlib", log);
            Assert.Contains("at HuluLauncher.Application.GoToMenu", log);
        }
    }
}
