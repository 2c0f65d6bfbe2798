/*
 * Carries one log line's text and category to LogEvent subscribers. Both values stay settable
 * after construction.
 */
using System;

namespace Talrelia.Diagnostics
{
	public class LogEventArgs : EventArgs
	{
		private string _messageText;
		private string _category;

		public LogEventArgs(string messageText, string category)
		{
			_messageText = messageText;
			_category = category;
		}

		public string MessageText
		{
			get { return _messageText; }
			set { _messageText = value; }
		}

		public string Category
		{
			get { return _category; }
			set { _category = value; }
		}
	}
}
