/*
 * Checks that initialising the log in a directory that already holds a large viewpoint.log starts
 * a second log file beside it and writes new entries there rather than into the old file.
 */
using System.IO;
using Talrelia.Diagnostics;
using Xunit;

namespace Talrelia.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogFileIsWrittenAndRolledOverWhenTooLarge()
        {
            string directory = Path.Combine(Path.GetTempPath(), "talrelia-log-" + Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            string existing = Path.Combine(directory, "viewpoint.log");
            // The 60000-character file plays the existing, oversized log; afterwards the test
            // expects two files matching viewpoint*.log.
            File.WriteAllText(existing, new string('x', 60000));

            // Verbose lets the Error entry below through the switch.
            Log.LoggingSwitch.Level = System.Diagnostics.TraceLevel.Verbose;
            Log.InitialiseLogFile("viewpoint.exe", directory);
            Log.Error("vote {0} failed", 12);

            string[] files = Directory.GetFiles(directory, "viewpoint*.log");
            Assert.Equal(2, files.Length);
            // Trace output can be buffered, so it is flushed before the current file is read.
            System.Diagnostics.Trace.Flush();
            string current = File.ReadAllText(Log.LogFileName);
            Assert.Contains("vote 12 failed", current);
            Assert.DoesNotContain("xxxx", current);
        }
    }
}
