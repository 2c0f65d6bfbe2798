using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Driver.Tests
{
    // ClickBase pumps WinForms (Application.DoEvents) while it waits for the base; Mono's WinForms
    // needs an X display, so a headless run gets its own Xvfb (ends with the test process).
    static class XDisplay
    {
        private static readonly object Sync = new object();

        public static void Ensure()
        {
            lock (Sync)
            {
                if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                {
                    return;
                }
                int display = 100 + Process.GetCurrentProcess().Id % 500;
                while (File.Exists("/tmp/.X" + display + "-lock"))
                {
                    display++;
                }
                Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -nolisten tcp -terminate") { UseShellExecute = false });
                for (int i = 0; i < 250 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                {
                    Thread.Sleep(20);
                }
                Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
            }
        }
    }
}
