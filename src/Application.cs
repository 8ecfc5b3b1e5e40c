/*
 * Runs an external player from Windows Media Center and hands the screen back to Media Center when
 * the player ends. GoToMenu pauses Media Center playback and starts the program named by the
 * HuluDesktopPath environment variable. It then minimizes the ehshell window, brings the player
 * forward, parks the cursor off-screen and blocks until the starter process and any HuluDesktop
 * process exit, then restores ehshell. Meanwhile, a static timer checks every 500 ms and closes
 * HuluDesktop once ehshell's window is in the foreground again. The timer and GoToMenu share the
 * cached ehshell process, and exceptions are appended to a per-user log file.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.Interop;

namespace HuluLauncher
{
    public class Application : ModelItem
    {
        /// <summary>
        /// Win32 virtual-key code and system-command values for the User32 imports below;
        /// KEYEVENT_KEYUP turns a keybd_event call into a key release.
        /// </summary>
        private const byte VK_ALT = 0x12;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_MINIMIZE = 0xF020;
        private const int KEYEVENT_KEYUP = 0x0002;

        [DllImport("User32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("User32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        private static extern long SetCursorPos(int x, int y);

        [DllImport("User32.dll")]
        private static extern int ShowCursor(bool bShow);

        /// <summary>
        /// Cached ehshell process, shared by the timer callback and GoToMenu; whichever runs first
        /// fills it, and once set it is never looked up again.
        /// </summary>
        static private Process _mediaCenterProcess = null;
        /// <summary>
        /// The lambda reads _windowWatchTimer only when a tick runs, and by then that field has
        /// been assigned, so naming it here before its initializer is not a problem.
        /// </summary>
        static private TimerCallback _windowWatchCallback = new TimerCallback((sender) =>
        {
            try
            {
                if (_mediaCenterProcess == null)
                {
                    Process[] procs = Process.GetProcessesByName("ehshell");
                    if (procs.Length > 0)
                    {
                        _mediaCenterProcess = procs[0];
                    }
                }

                // With no ehshell process there is no window to watch, so the timer stops itself
                // instead of polling forever.
                if (_mediaCenterProcess == null)
                {
                    _windowWatchTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    return;
                }

                if (_mediaCenterProcess.MainWindowHandle == GetForegroundWindow())
                {
                    Process huluDesktop = null;

                    Process[] procs = Process.GetProcessesByName("HuluDesktop");
                    if (procs.Length > 0)
                    {
                        huluDesktop = procs[0];
                        // CloseMainWindow asks the player's main window to close rather than
                        // killing the process, which lets GoToMenu's WaitForExit on its own handle
                        // return normally.
                        huluDesktop.CloseMainWindow();
                        huluDesktop.Dispose();
                        _windowWatchTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception also stops the timer, so a failing tick is logged once instead of
                // every 500 ms.
                _windowWatchTimer.Change(Timeout.Infinite, Timeout.Infinite);
                LogException(ex);
            }
        });
        /// <summary>
        /// Created disabled (due time Timeout.Infinite); GoToMenu arms it with Change(0, 500) once
        /// the player is up, so it ticks every 500 ms.
        /// </summary>
        static private System.Threading.Timer _windowWatchTimer = new System.Threading.Timer(_windowWatchCallback, null, Timeout.Infinite, 500);   // after the HuluDesktop player launches, watch for MCE to return to the foreground and close the player then

        /// <summary>
        /// Shared by all instances; LogException writes nothing while it is empty.
        /// </summary>
        static private string _logPath = string.Empty;
        private AddInHost _host;

        public Application(AddInHost host)
        {
            _host = host;

            // Only the first instance resolves the path, to a HuluLauncher\logfile.txt under the
            // user's local application data folder, creating the folder and file if they are
            // missing.
            if (String.IsNullOrEmpty(_logPath))
            {
                DirectoryInfo dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "HuluLauncher");
                if (!dir.Exists)
                {
                    dir.Create();
                }
                FileInfo file = new FileInfo(dir.FullName + Path.DirectorySeparatorChar + "logfile.txt");
                if (!file.Exists)
                {
                    // File.Create returns an open stream; disposing it at once frees the handle so
                    // the StreamWriter in LogException can open the file later.
                    file.Create().Dispose();
                }

                _logPath = file.FullName;
            }
        }

        public void GoToMenu()
        {
            try
            {
                // The cursor is sent beyond the primary screen's width, for example to x = 6920 on
                // a 1920-pixel-wide display, so it sits outside the visible area.
                Rectangle screenBounds = Screen.PrimaryScreen.Bounds;
                // ShowCursor lowers a display counter with each false call, and the cursor is
                // drawn only while that counter is zero or more; the later calls lower it again.
                ShowCursor(false);
                SetCursorPos(screenBounds.Width + 5000, 0);

                if (_mediaCenterProcess == null)
                {
                    Process[] procs = Process.GetProcessesByName("ehshell");
                    if (procs.Length > 0)
                    {
                        _mediaCenterProcess = procs[0];
                    }
                }

                // Setting PlayRate to 0 pauses Media Center's own playback; this is skipped when
                // there is no media experience or transport.
                if (_host.MediaCenterEnvironment.MediaExperience != null && _host.MediaCenterEnvironment.MediaExperience.Transport != null)
                {
                    _host.MediaCenterEnvironment.MediaExperience.Transport.PlayRate = 0f;
                }

                // Any %VAR% references inside the environment variable's value are expanded before
                // the program is started.
                String huluDesktopPath = Environment.ExpandEnvironmentVariables(Environment.GetEnvironmentVariable("HuluDesktopPath"));
                Process starterProcess = System.Diagnostics.Process.Start(huluDesktopPath);

                // The two-second pause gives the started program time to create its main window
                // before MainWindowHandle is read for the maximize and foreground calls.
                Thread.Sleep(2000);

                // maximize the starter process
                SendMessage(starterProcess.MainWindowHandle, WM_SYSCOMMAND, SC_MAXIMIZE, 0);

                // minimize MCE and set the starter process to the foreground
                if (_mediaCenterProcess != null)
                {
                    SendMessage(_mediaCenterProcess.MainWindowHandle, WM_SYSCOMMAND, SC_MINIMIZE, 0);
                }
                SetForegroundWindow(starterProcess.MainWindowHandle);

                Thread.Sleep(500);

                // hide cursor
                ShowCursor(false);
                SetCursorPos(screenBounds.Width + 5000, 0);

                // start watching the foreground window so that HuluDesktop is closed as soon as MCE is in the foreground
                _windowWatchTimer.Change(0, 500);

                // wait for the HuluDesktop starter process to exit
                starterProcess.WaitForExit();
                // The starter has exited by now; only the process it left behind is still of
                // interest.
                starterProcess.Dispose();

                // at this point the starter process will have fired off the HuluDesktop process
                Process huluDesktop = null;
                    
                // wait for HuluDesktop to exit, and meanwhile maximize it if it's already running
                Process[] procs2 = Process.GetProcessesByName("HuluDesktop");
                // Only the first HuluDesktop process is tracked; if none is running, the method
                // falls straight through to restoring Media Center.
                if (procs2.Length > 0)
                {
                    huluDesktop = procs2[0];
                    SendMessage(huluDesktop.MainWindowHandle, WM_SYSCOMMAND, SC_MAXIMIZE, 0);

                    if (_mediaCenterProcess != null)
                    {
                        SendMessage(_mediaCenterProcess.MainWindowHandle, WM_SYSCOMMAND, SC_MINIMIZE, 0);
                    }
                    SetForegroundWindow(huluDesktop.MainWindowHandle);
                    ShowCursor(false);
                    SetCursorPos(screenBounds.Width + 5000, 0);

                    // start watching the foreground window so that HuluDesktop is closed as soon as MCE is in the foreground
                    _windowWatchTimer.Change(0, 500);

                    // Blocks the add-in call until the player exits, whether the user closes it or
                    // the timer closes it after ehshell comes back to the foreground.
                    huluDesktop.WaitForExit();
                    huluDesktop.Dispose();
                }

                if (_mediaCenterProcess != null)
                {
                    // Stopping the timer first keeps a late tick from acting while ehshell is
                    // being restored.
                    _windowWatchTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // go back to MCE
                    SendMessage(_mediaCenterProcess.MainWindowHandle, WM_SYSCOMMAND, SC_MAXIMIZE, 0);
                    SetForegroundWindow(_mediaCenterProcess.MainWindowHandle);
                    ShowCursor(false);
                    SetCursorPos(screenBounds.Width + 5000, 0);

                    // press and release alt
                    Thread.Sleep(500);
                    // Each keybd_event injects one keyboard event; the second call, with
                    // KEYEVENT_KEYUP, releases Alt so the key is not left held down.
                    keybd_event(VK_ALT, 0, 0, 0);
                    Thread.Sleep(500);
                    keybd_event(VK_ALT, 0, KEYEVENT_KEYUP, 0);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception, then rethrows it with "throw;", which keeps the original
                // stack trace for the caller.
                LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Appends a timestamp, message, source, failing method and stack trace, then two blank
        /// lines; the StreamWriter opened in append mode adds to any existing text.
        /// </summary>
        static private void LogException(Exception ex)
        {
            if (!String.IsNullOrEmpty(_logPath))
            {
                using (StreamWriter log = new StreamWriter(_logPath, true))
                {
                    log.WriteLine(DateTime.Now.ToString());
                    log.WriteLine(ex.Message);
                    log.WriteLine(ex.Source);
                    log.WriteLine(ex.TargetSite);
                    log.WriteLine(ex.StackTrace);
                    log.WriteLine("");
                    log.WriteLine("");
                }
            }
        }
    }
}
