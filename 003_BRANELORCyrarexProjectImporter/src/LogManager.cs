using System;
using System.IO;

namespace BRANELOR.Cyrarex.ProjectImporter
{
	// Static class that maintains a log file
	public static class LogManager
	{
		#region Private variables

		private static TextWriter	stream;    // The stream to be used for this log.
		private static string		CurrentLog;// Path to the log being used.

		#endregion

		#region Static member defaults

		/// <summary>
		/// When this is false, every method is a no-op and CreateLog reports success.
		/// </summary>
		public static bool LogEnabled
		{ get; set; }

		/// <summary>
		/// Path of the most recently closed log. ViewLog opens this path.
		/// </summary>
		public static string LastLog
		{ get; set; }

		static LogManager()
		{
			stream     = null;
			CurrentLog = "";
			LogEnabled = true;
			LastLog    = "";
		}

		#endregion

		// Create a log file and open the stream for writing
		public static bool CreateLog(string path)
		{
			if (LogEnabled)
			{
				try
				{
					// Any log that is already open is closed first, so that LastLog points to it.
					CloseLog();

					// Create the Logs directory if it does not exist
					if (!Directory.Exists(path))
					{
						Directory.CreateDirectory(path);
					}

					// Create the log and open it for writing
					CurrentLog = (path + @"\log " + DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".txt").Replace(@"\\", @"\");
					stream     = File.CreateText(CurrentLog);
				}
				catch
				{
					// On failure, later Add calls are silently skipped.
					stream = null;
					return false;
				}
			}

			return true;
		}

		// Close the file, flush the stream etc.
		public static void CloseLog()
		{
			if (LogEnabled && stream != null)
			{
				stream.Close();
				stream.Dispose();
				stream = null;
				LastLog = CurrentLog;
				CurrentLog = "";
			}
		}

		// Add a line to the log
		public static void Add(string Msg)
		{
			if (LogEnabled && stream != null)
			{
				// Messages are written only while a log is open, whether created through CreateLog
				// or not.
				Add(Msg, false);
			}
		}

		// Add a line to the log with the current date/time optionally displayed
		public static void Add(string Msg, bool outputDate)
		{
			if (LogEnabled && stream != null)
			{
				// The 21 blank spaces match the width of "yyyy-MM-dd HH:mm:ss: " (19 + 2), so
				// lines with and without a date align.
				stream.WriteLine((outputDate ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " : "                     ") + Msg);
			}
		}

		// Add a message and complete Keyword content to the log
		public static void Add(string Msg, Keyword kw)
		{
			if (LogEnabled && stream != null)
			{
				Add(Msg, kw, false);
			}
		}

		// Add a message and complete Keyword content to the log with the current date/time optionally displayed
		public static void Add(string Msg, Keyword kw, bool outputDate)
		{
			if (LogEnabled && stream != null)
			{
				stream.WriteLine((outputDate ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " : "                     ") + Msg);

				// Every line of the keyword is logged, including its keyword line, indented under
				// the message.
				for (int i = 0; i < kw.LineCount(); i++)
				{
					stream.WriteLine("                     " + kw.GetLine(i));
				}
			}
		}

		// Add a message, date and content to the log
		public static void AddFormat(string format, bool outputDate, params object[] items)
		{
			if (LogEnabled && stream != null)
			{
				stream.Write(outputDate ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " : "                     ");
				stream.WriteLine(String.Format(format, items));
			}
		}

		// Display the current log in a text editor
		public static void ViewLog()
		{
			if (LastLog.Length > 0 && File.Exists(LastLog))
			{
				try
				{
					// The path is quoted so that names containing spaces, such as "log ...", open
					// as a single argument.
					System.Diagnostics.Process.Start(@"""" + LastLog + @"""");
				}
				catch
				{
				}
			}
		}
	}
}
