/*
 * Holds the current log file name and shared timing state, and picks a log path that no other
 * process has open. It also rolls a file over once it passes a size limit. GenerateLogFileName
 * chooses the path first; CheckLogFileSize then archives it under a timestamped name and prunes
 * old archives. Reading LastLogLapseTime resets a shared timestamp.
 */
using System;
using System.Globalization;
using System.IO;

namespace Talrelia.Diagnostics
{
	public static class BaseLog
	{
		#region Private Fields
		private static DateTime _lastLogTime = DateTime.Now;

		private static string _currentLogfileName = "default.log";
		#endregion

		#region Constants
		internal const string _LogFileExtension = ".log";
        private const int _LogfileRolloverSize = 51200;
        private const int _LogfileMaxRollovers = 2;
		#endregion

		public static string LogFileName
		{
			get
			{
				return _currentLogfileName;
			}

			set
			{
				_currentLogfileName = value;
			}
		}

        internal static int LogFileRolloverSize
        {
            get { return _LogfileRolloverSize; }
        }

		internal static DateTime LastLogTime
		{
			get { return _lastLogTime; }
		}

		internal static string LastLogLapseTime
		{
			get
			{
				DateTime currentTime = DateTime.Now;
				TimeSpan LogSpan = currentTime.Subtract(_lastLogTime);
				// Because of this reset, each read returns the time since the previous read, not
				// since the first log line.
				_lastLogTime = currentTime;
				return LogSpan.ToString();
			}
		}

		internal static string GenerateLogFileName(string applicationName, string directory, string fileNamePrefix)
		{
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			string logFileName = string.Format(CultureInfo.CurrentCulture, "{0}\\{1}{2}{3}", directory,
					fileNamePrefix, applicationName, _LogFileExtension);

			// Numbering starts at 2 on the first clash: with directory "logs", prefix "p" and name
			// "App", an open "logs\pApp.log" leads to "logs\p_App2.log", then "logs\p_App3.log".
			int fileOrdinal = 2;

			// Each probe opens the candidate for writing, which creates the file if it does not
			// exist yet.
			while (IsFileOpen(logFileName))
			{
				logFileName = string.Format(CultureInfo.CurrentCulture,
					"{0}\\{1}_{2}{3}{4}", directory, fileNamePrefix,
					applicationName, fileOrdinal.ToString(), _LogFileExtension);
				++fileOrdinal;
			}

			return logFileName;
		}

		internal static void CheckLogFileSize(string fileName, int rollOverSize)
        {
            if (File.Exists(fileName))
            {
                FileInfo file = new FileInfo(fileName);
                
                if (file.Length > rollOverSize)
                {
                    // For example, "App.log" is archived as "App_yyyyMMdd_HHmmss_ff.log".
                    string rollOverFileSuffix = string.Format("_{0}{1}", GetOrderedTimeStamp(), _LogFileExtension);
                    string rollOverFileName = fileName.Replace(_LogFileExtension, rollOverFileSuffix);
                    File.Copy(fileName, rollOverFileName, true);
                    File.Delete(fileName);
                }

                // cleanup rollover files over max count
                string rollOverFilePattern = string.Format("{0}_*{1}", Path.GetFileNameWithoutExtension(fileName), _LogFileExtension);
                string[] rollOverFiles = Directory.GetFiles(Path.GetDirectoryName(fileName), rollOverFilePattern);
                // The timestamp runs from the largest unit to the smallest, so ordinal sorting
                // puts the oldest archives first.
                Array.Sort(rollOverFiles, StringComparer.Ordinal);

                // Keeps the newest two: with five matches, indexes 0 to 2 are deleted, and with
                // two or fewer the loop does not run.
                for(int i=0; i < rollOverFiles.GetLength(0) - _LogfileMaxRollovers ; ++i)
                {
                    File.Delete(rollOverFiles[i]);
                }
            }
        }

		private static bool IsFileOpen(string fileName)
		{
			bool open = false;

			try
			{
				FileStream stream = File.OpenWrite(fileName);
				stream.Close();
			}
			catch (IOException) // it thows an IOException
			{
				// Only an IOException counts as in use; any other exception escapes.
				open = true;
			}

			return open;
		}

		private static string GetOrderedTimeStamp()
		{
			return GetOrderedTimeStamp(DateTime.Now);
		}

		private static string GetOrderedTimeStamp(DateTime time)
		{
			return time.ToString("yyyyMMdd_HHmmss_ff", CultureInfo.CurrentCulture);
		}
	}
}
