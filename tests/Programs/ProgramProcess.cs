using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace Programs
{
    /// <summary>
    /// A program of the repo run as the README starts it (mono &lt;folder&gt;/bin/Debug/&lt;name&gt;.exe), in a process of its own.
    /// Its folder is copied, so that the appSettings given here (free ports) go into the copy's configuration alone.
    /// </summary>
    public sealed class ProgramProcess : IDisposable
    {
        private readonly Process _process;
        private readonly string _folder;
        private readonly List<string> _output = new List<string>();

        /// <param name="exe">the program's path below the repo's root, e.g. Talrelia.TalreliaHub/bin/Debug/Talrelia.TalreliaHub.exe</param>
        public ProgramProcess(string exe, IDictionary<string, string> appSettings, params string[] args)
        {
            string source = Path.Combine(RepoRoot, exe);
            _folder = Path.Combine(Path.GetTempPath(), "talrelia-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(source), "*", SearchOption.AllDirectories))
            {
                string copy = _folder + file.Substring(Path.GetDirectoryName(source).Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string program = Path.Combine(_folder, Path.GetFileName(exe));
            if (appSettings != null && appSettings.Count > 0)
            {
                XDocument config = XDocument.Load(program + ".config");
                foreach (KeyValuePair<string, string> setting in appSettings)
                {
                    config.Descendants("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == setting.Key).SetAttributeValue("value", setting.Value);
                }
                config.Save(program + ".config");
            }
            _process = Process.Start(new ProcessStartInfo("mono", "--debug \"" + program + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = _folder
            });
            DataReceivedEventHandler keep = (s, e) =>
            {
                lock (_output)
                {
                    _output.Add(e.Data);
                    Monitor.PulseAll(_output);
                }
            };
            _process.OutputDataReceived += keep;
            _process.ErrorDataReceived += keep;
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>Waits for a line of the program's output that holds the text.</summary>
        public void WaitFor(string text, int seconds = 60)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            lock (_output)
            {
                while (!_output.Any(line => line != null && line.Contains(text)))
                {
                    if (_process.HasExited || !Monitor.Wait(_output, deadline - DateTime.Now > TimeSpan.Zero ? deadline - DateTime.Now : TimeSpan.Zero))
                    {
                        throw new TimeoutException("no \"" + text + "\" from " + _process.StartInfo.Arguments + ":\n" + string.Join("\n", _output));
                    }
                }
            }
        }

        /// <summary>Writes a line to the program's standard input.</summary>
        public void WriteLine(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        public void Dispose()
        {
            try
            {
                _process.Kill();
                _process.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        public static string RepoRoot
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "Talrelia.sln")))
                {
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                }
                return folder;
            }
        }

        private static readonly Random Ports = new Random(Guid.NewGuid().GetHashCode());

        /// <summary>
        /// A free TCP port on the loopback interface, below the range the system hands out itself (the hubs' service ports, outgoing
        /// connections): a program started on it binds it a second or two later, and one of those could have taken it by then.
        /// </summary>
        public static int FreePort()
        {
            while (true)
            {
                int port;
                lock (Ports)
                {
                    port = Ports.Next(20000, 32000);
                }
                var listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }
    }
}
