using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Reflection;
using Logging.Properties;

namespace Talrelia.Diagnostics
{
	/// <summary>
	/// This acts as basic logging utility class for Viewpoint logging requirements.
	/// This component uses the switches that are defined in configuration file for Logging.
	/// It uses two switches, one is Trace switch "logLevelSwitch" which is used to control
	/// the logging verbosity, and second Boolean switch "logDetailSwitch" which is one
	/// to include additional details in Log message.
	/// 
	/// This controller is static in nature and the properties doesn't get reset automatically. WE have
	/// to EXPLICITLY reset be restarting the application.
	/// If modified to dynamic version, make sure that you call subscribe/unsubscribe method appropriately,
	/// else you'll have memory leaks.
	/// </summary>
	public static class Log
	{
		#region Private Fields
		// Web.config switch.
		/// <summary>
		/// controls the logging verbosity.
		/// </summary>
		private static TraceSwitch _loggingSwitch = new TraceSwitch("logLevelSwitch", 
			"Logging Level Switch in config file.");

        private static BooleanSwitch _logDetailSwitch = new BooleanSwitch("logDetailSwitch",
            "Include additional detail in log lines.");

		private static TextWriterTraceListener _filelistener;
		#endregion

		#region Log Events

		private static EventHandler<LogEventArgs> _logEvent;

		#endregion

		public static event EventHandler<LogEventArgs> LogEvent
		{
		    add
		    {
		        EventHandler<LogEventArgs> currentEvent;
		        EventHandler<LogEventArgs> newEvent;
		        // To avoid lock, the following code uses atomic operations on 
		        // delegate chain described in rfc: CLR via C#, chapter 11.
		        do
		        {
		            currentEvent = _logEvent;
		            newEvent = (EventHandler<LogEventArgs>)Delegate.Combine(currentEvent, value);
		        } while (Interlocked.CompareExchange(ref _logEvent, newEvent, currentEvent) != currentEvent);
		    }
		    remove
		    {
		        EventHandler<LogEventArgs> currentEvent;
		        EventHandler<LogEventArgs> newEvent;
		        // To avoid lock, the following code uses atomic operations on 
		        // delegate chain described in rfc: CLR via C#, chapter 11.
		        do
		        {
		            currentEvent = _logEvent;
		            newEvent = (EventHandler<LogEventArgs>)
                        Delegate.Remove(currentEvent, value);
		        } while(Interlocked.CompareExchange(ref _logEvent, newEvent, currentEvent) != currentEvent);
		    }
		}

		#region Public API

		/// <summary>
		/// Indicates the logging level.
		/// </summary>
		public static TraceSwitch LoggingSwitch
		{
			get { return _loggingSwitch; }
		}

        /// <summary>
        /// Indicates whether additional details should be included.
        /// </summary>
        public static BooleanSwitch LogDetailSwitch
        {
            get { return _logDetailSwitch; }
        }

		/// <summary>
		/// provides the log file name being currently written.
		/// </summary>
		public static string LogFileName
		{
			get { return BaseLog.LogFileName; }
		}

		#endregion

		public static void InitialiseLogFile(string applicationName)
		{
			InitialiseLogFile(applicationName, Utils.GetTalreliaSharedLogsDirectory());
		}

		#region TraceMessages
		/// <summary>
		/// Prepares application trace for initialization with specified logfile name 
		/// i.e. all subsequent message will be logged in this logfile.
		/// we need not ensure the logfile exists before calling this method, 
		/// internally it creates one if it doesn't exist.
		/// </summary>
		/// <param name="applicationName">Identifier for application.</param>
		/// <param name="directory">directory where log file will be created.</param>
        public static void InitialiseLogFile(string applicationName, string directory)
		{
            // strip any directory path and extension from the name
            applicationName = Path.GetFileNameWithoutExtension(applicationName);

            BaseLog.LogFileName = BaseLog.GenerateLogFileName(applicationName, directory, string.Empty);

            BaseLog.CheckLogFileSize(BaseLog.LogFileName, BaseLog.LogFileRolloverSize);

			_filelistener = new TextWriterTraceListener(BaseLog.LogFileName, "fileListener");
			_filelistener.TraceOutputOptions = TraceOptions.DateTime;

			Trace.Listeners.Add(_filelistener);

			// Set AutoFlush to be true, since we are using TextWriterTraceListener
			Trace.AutoFlush = true;

			// Log the application initalization message.
			Info(Resources.stars);
            Info(Resources.appName, applicationName);
            Info(Resources.stars);
		}

		[Conditional("DEBUG")]
		public static void Debug()
		{
            Debug(3, string.Empty);
		}

	    public static void Debug(string messageText, params object[] args)
		{
            Debug(3, string.Format(CultureInfo.CurrentCulture, messageText, args));
		}

        public static void Debug(string messageText)
        {
            Debug(3, messageText);
        }

		/// <summary>
		/// Displays the message in category of Information.
		/// </summary>
		/// <param name="messageText">message to be logged.</param>
		public static void Info(string messageText)
		{
            TraceLine(_loggingSwitch.TraceInfo, messageText, Resources.infoCategory);
		}

		/// <summary>
		/// Displays the message supplied in category of Information.
		/// </summary>
		/// <param name="messageText">message format to be logged.</param>
		/// <param name="args">values to be placed in message format.</param>
		public static void Info(string messageText, params object[] args)
		{
            TraceLine(_loggingSwitch.TraceInfo, string.Format(CultureInfo.CurrentCulture, messageText, args), Resources.infoCategory);
		}

		/// <summary>
		/// Displays message at the level of Warning category.
		/// </summary>
		/// <param name="messageText">message to be logged.</param>
		public static void Warning(string messageText)
		{
			TraceLine(_loggingSwitch.TraceWarning, messageText, Resources.warningCategory);
		}

		/// <summary>
		/// Displays message at the level of Warning category.
		/// </summary>
		/// <param name="messageText">message format to be logged.</param>
		/// <param name="args">values to be placed in message format.</param>
		public static void Warning(string messageText, params object[] args)
		{
            TraceLine(_loggingSwitch.TraceWarning, string.Format(CultureInfo.CurrentCulture, messageText, args), Resources.warningCategory);
		}

		/// <summary>
		/// Displays message at the level of Error category.
		/// </summary>
		/// <param name="messageText">message to be logged.</param>
		public static void Error(string messageText)
		{
			TraceLine(_loggingSwitch.TraceError, messageText, Resources.errorCategory);
		}

		/// <summary>
		/// Displays message at the level of Error category.
		/// </summary>
		/// <param name="messageText">message format to be logged.</param>
		/// <param name="args">values to be placed in message format.</param>
		public static void Error(string messageText, params object[] args)
        {
            TraceLine(_loggingSwitch.TraceError, string.Format(CultureInfo.CurrentCulture, messageText, args), Resources.errorCategory);
		}

		/// <summary>
		/// Displays message at the level of Verbose category.
		/// </summary>
		/// <param name="messageText">message to be logged.</param>
		public static void Verbose(string messageText)
		{
			TraceLine(_loggingSwitch.TraceVerbose, messageText, Resources.verboseCategory);
		}

		/// <summary>
		/// Displays message at the level of Verbose category.
		/// </summary>
		/// <param name="messageText">message format to be logged.</param>
		/// <param name="args">values to be placed in message format.</param>
		public static void Verbose(string messageText, params object[] args)
		{
            TraceLine(_loggingSwitch.TraceVerbose, string.Format(CultureInfo.CurrentCulture, messageText, args), Resources.verboseCategory);
		}

		#endregion

		#region Private methods
		/// <summary>
		/// Gets the ID of the current thread.
		/// </summary>
		private static string GetThreadID()
		{
			return Thread.CurrentThread.Name ?? Thread.CurrentThread.GetHashCode().ToString();
		}

		/// <summary>
		/// Used for senstive logging, when we want to get the caller of the current level of method.
		/// </summary>
		private static string WhoCalledMe(int index)
		{
			StackTrace trace = new StackTrace();
			System.Diagnostics.StackFrame frame = trace.GetFrame(index);
			MethodBase method = frame.GetMethod();
			return method.Name;
		}

		private static void Debug(int callLevelIndex, string messageText)
		{
		}

        private static void TraceLine(bool traceSwitch, string messageText, string category)
        {
            if (_logDetailSwitch.Enabled)
            {
                // Trace messages.
                Trace.WriteLineIf(traceSwitch,
                                  String.Format(CultureInfo.CurrentCulture, Resources.traceFormatWithTiming,
                                    BaseLog.LastLogTime, GetThreadID(),
                                    messageText, BaseLog.LastLogLapseTime), category);
            }
            else
            {
                Trace.WriteLineIf(traceSwitch,
                                  String.Format(CultureInfo.CurrentCulture, Resources.traceFormat,
                                    DateTime.Now, messageText), category);
            }

            // Signal Event
            SignalLogEvent(messageText, category);
        }

		#endregion

        #region Signal Event

		private static void SignalLogEvent(string messageText, string category)
		{
			EventHandler<LogEventArgs> evtLogEvent = _logEvent;

			if (evtLogEvent != null)
			{
				foreach (EventHandler<LogEventArgs> handler in evtLogEvent.GetInvocationList())
				{
					handler.BeginInvoke(null, new LogEventArgs(messageText, category), delegate(IAsyncResult ar)
					{
						try
						{
							((EventHandler<LogEventArgs>)ar.AsyncState).EndInvoke(ar);
						}
						catch (Exception ex)
						{
							Trace.WriteLine(ex.ToString(), Resources.errorCategory);
						}
					}, handler);
				}
			}
		}

        #endregion

	}
}
