using System;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using System.Linq;
using Microsoft.Win32;
using Wintellect.Threading.ResourceLocks;


namespace BRANELOR.Cyrarex.Util
{
	/// <summary>
	/// Centralized debugging utilities, including checking the registry to see if debugging is enabled.
	/// </summary>
	public static class DebugReporting
	{
		private static ResourceLock _lock;
		private static Mutex _registryMutex;
		private static SafeTimer _registryTimer;
		private static string _registryKeyPath;
		private static bool _isEnabled;
		private static string _logDirectory;


		static DebugReporting()
		{
			_lock = new OneManyResourceLock ();
			// A named system-wide mutex, so registry access is serialized across processes as well
			// as threads.
			_registryMutex = new Mutex (false, "Cyrarex_EventLog");
			// Rereads the registry about every 1000 ms, so changes made by other processes are
			// picked up without a restart.
			_registryTimer = new SafeTimer (new Action<object>(RegUpdateTimerCallback), null, 1000);
			_registryTimer.Start (false);
			Initialize ("1.0.0.0");
		}


		/// <summary>
		/// Gets or sets the registry setting indicating if debug reporting is enabled.
		/// </summary>
		public static bool IsEnabled {
			get {
				bool debug_reporting_on;
				using (_lock.WaitToRead ()) {
					debug_reporting_on = _isEnabled;
				}
				return debug_reporting_on;
			}
			set {
				// Compares against the cached value outside the write lock. The cache changes only
				// when the registry write succeeds.
				if (value == IsEnabled) {
					return;
				}
				using (_lock.WaitToWrite ()) {
					if (WriteIsEnabled (value)) {
						_isEnabled = value;
					}
				}
			}
		}


		/// <summary>
		/// Gets or sets the registry setting holding the folder in which debug log files are written.
		/// </summary>
		public static string LogDirectory {
			get {
				string reporting_directory;
				using (_lock.WaitToRead ()) {
					reporting_directory = _logDirectory;
				}
				return reporting_directory;
			}
			set {
				if (value == LogDirectory) {
					return;
				}
				using (_lock.WaitToWrite ()) {
					if (WriteLogDirectory (value)) {
						_logDirectory = value;
					}
				}
			}
		}


		/// <summary>
		/// Will be called once every second so the debug registry flag can be read on a schedule.
		/// </summary>
		public static void RegUpdateTimerCallback(object state)
		{
			using (_lock.WaitToWrite ()) {
				_isEnabled = ReadIsEnabled ();
				_logDirectory = ReadLogDirectory ();
			}
		}


		/// <summary>
		/// Call this method before calling IsEnabled or LogDirectory.
		/// </summary>
		public static void Initialize(string version)
		{
			using (_lock.WaitToWrite ()) {
				_registryKeyPath = string.Format ("Software\\Privemex Connect Solutions\\Cyrarex\\Debugging\\{0}", version ?? "1.0.0.0");
				_isEnabled = ReadIsEnabled ();
				_logDirectory = ReadLogDirectory ();
			}
		}


		/// <summary>
		/// Generates the name of the log file, by concatenating the specified base name with the optional suffix.
		/// </summary>
		/// 
		/// <param name="folder">
		/// The folder in which the log file should be created.
		/// </param>
		/// 
		/// <param name="baseName">
		/// The base name of the log file.
		/// </param>
		/// 
		/// <param name="suffix">
		/// An additional suffix appended to the log file base name.
		/// </param>
		/// 
		/// <returns>
		/// The name of the log file.
		/// </returns>
		public static string GenerateLogName(string baseName, string folder = null, string suffix = null)
		{
			// An empty or whitespace folder or suffix is ignored. Example: baseName "svc" with
			// suffix "a" gives "svc-a.log" in LogDirectory.
			folder = string.IsNullOrWhiteSpace (folder) ? LogDirectory : folder;
			suffix = string.IsNullOrWhiteSpace (suffix) ? string.Empty : string.Format ("-{0}", suffix);
			string file_name = string.Format ("{0}{1}.{2}", baseName, suffix, "log");
			return Path.Combine (folder, file_name);
		}


		/// <summary>
		/// Resets the specified log file to empty. If the file is unable to be opened before the default timeout period,
		/// the file is not reset.
		/// </summary>
		public static void ResetLogFile(Mutex reportAccessMutex, string reportFileName, UserImpersonation impersonationContext = null)
		{
			if (!IsEnabled || reportFileName == null || reportAccessMutex == null) {
				return;
			}
			if ((impersonationContext != null) && !impersonationContext.IsInitialized) {
				return;
			}
			try {
				// Waits at most 1 s for the mutex. On timeout, or on any exception, the file is
				// left as it is.
				if (reportAccessMutex.WaitOne (1000)) {
					try {
						using (impersonationContext != null ? impersonationContext.Impersonate () : null) {
							File.WriteAllText (reportFileName, string.Empty);
						}
					} finally {
						reportAccessMutex.ReleaseMutex ();
					}
				}
			} catch {
			}
		}


		/// <summary>
		/// If the log file does not exist and debug reporting is enabled a new file with a start header is created and then returns true; if debug reporting
		/// is NOT enabled this method will return false.  If the log file exists and debug reporting is enabled, this method will trim the log file once it
		/// exceeds 500 lines, save the updated file and then return true.
		/// </summary>
		public static bool PrepareLogFile(Mutex reportAccessMutex, string reportFileName, UserImpersonation impersonationContext = null)
		{
			if (!IsEnabled || reportFileName == null || reportAccessMutex == null) {
				return false;
			}
			if ((impersonationContext != null) && !impersonationContext.IsInitialized) {
				return false;
			}
			try {
				if (reportAccessMutex.WaitOne (1000)) {
					try {
						using (impersonationContext != null ? impersonationContext.Impersonate () : null) {
							if (File.Exists (reportFileName)) {
								DateTime date_time = DateTime.Now;
								DateTime date = date_time.Date;
								// Daily header separator...
								if (date > File.GetLastWriteTime (reportFileName).Date) {
									File.AppendAllText (reportFileName, string.Format ("{0}=====   {1}   =====", Environment.NewLine, DateTime.Now.ToShortDateString ()));
								}
								string[] lines = File.ReadAllLines (reportFileName);
								// Once the file passes 500 lines, the first 450 are dropped. For
								// example, 520 lines shrink to 70, and then a trim marker is
								// added.
								if (lines.Length > 500) {
									File.WriteAllLines (reportFileName, lines.Skip (450).ToArray ());
									File.AppendAllText (reportFileName, string.Format ("{0}=====   {1} at {2}   =====", Environment.NewLine, DateTime.Now.ToShortDateString (), DateTime.Now.ToShortTimeString ()));
								}
							} else {
								File.AppendAllText (reportFileName, string.Format ("{0}>>>>>   {1}   <<<<<", Environment.NewLine, DateTime.Now.ToShortDateString ()));
							}
						}
					} finally {
						reportAccessMutex.ReleaseMutex ();
					}
					// Returns true only if the mutex was acquired. Failures after that point still
					// return true, because they are caught inside the finally.
					return true;
				}
			} catch {
			}
			return false;
		}


		/// <summary>
		/// Appends a time-stamped message to the specified report file.
		/// </summary>
		/// 
		/// <param name="reportAccessMutex">
		/// The Mutex instance that will prevent simultaneous writings to the same event log by threads, processes, and/or applications.
		/// </param>
		/// 
		/// <param name="reportFileName">
		/// The file to which the message is appended.
		/// </param>
		/// 
		/// <param name="message">
		/// The message to report.
		/// </param>
		/// 
		/// <param name="values">
		/// Values that are to be placed in the supplied message format.
		/// </param>
		public static void AppendToReport(Mutex reportAccessMutex, string reportFileName, string message, params object[] values)
		{
			AppendMessage (reportAccessMutex, reportFileName, null, DateTime.Now, message, values);
		}


		public static void AppendToReportNoTS(Mutex reportAccessMutex, string reportFileName, string message, params object[] values)
		{
			// DateTime.MinValue makes FormatTimestamp return an empty string, so the line carries
			// no time stamp.
			AppendMessage (reportAccessMutex, reportFileName, null, DateTime.MinValue, message, values);
		}


		public static void AppendToReport(Mutex reportAccessMutex, string reportFileName, UserImpersonation impersonationContext, string message, params object[] values)
		{
			AppendMessage (reportAccessMutex, reportFileName, impersonationContext, DateTime.Now, message, values);
		}


		/// <summary>
		/// Appends a time-stamped message describing the specified exception to the report file.
		/// </summary>
		/// 
		/// <param name="reportAccessMutex">
		/// The Mutex instance that will prevent simultaneous writings to the same event log by threads, processes, and/or applications.
		/// </param>
		/// 
		/// <param name="reportFileName">
		/// The file to which the message is appended.
		/// </param>
		/// 
		/// <param name="message">
		/// The message to report.
		/// </param>
		/// 
		/// <param name="exception">
		/// The exception to report.
		/// </param>
		public static void AppendExceptionToReport(Mutex reportAccessMutex, string reportFileName, string message, Exception exception)
		{
			AppendException (reportAccessMutex, reportFileName, null, DateTime.Now, message, exception);
		}


		private static void AppendMessage(Mutex accessMutex, string fileName, UserImpersonation impersonation, DateTime timestamp, string message, object[] values)
		{
			if (!IsEnabled || fileName == null || accessMutex == null) {
				return;
			}
			if (impersonation != null && !impersonation.IsInitialized) {
				// When impersonation is not ready, the line is still written under the current
				// identity, with a prefix, and without taking the mutex.
				WriteMessage (fileName, timestamp, null, "<Failed to impersonate>", message, values);
				return;
			}
			try {
				if (accessMutex.WaitOne (1000)) {
					WriteMessage (fileName, timestamp, impersonation, string.Empty, message, values);
					accessMutex.ReleaseMutex ();
				} else {
					// On a mutex timeout the line is still written, marked with a prefix. It is
					// not released here because it was never acquired.
					WriteMessage (fileName, timestamp, impersonation, "<MUTEX TIMEOUT>", message, values);
				}
			} catch {
			}
		}


		private static void WriteMessage(string fileName, DateTime timestamp, UserImpersonation impersonation, string prefix, string message, object[] values)
		{
			try {
				using (impersonation != null ? impersonation.Impersonate () : null) {
					// A format error throws here and is swallowed, so that message is dropped
					// silently.
					message = string.Format (message, values);
					prefix = string.IsNullOrEmpty (prefix) ? string.Empty : string.Format ("({0}) ", prefix);
					string text = FormatTimestamp (timestamp);
					File.AppendAllText (fileName, string.Format ("{0}{1}{2}{3}", text, prefix, message, Environment.NewLine));
				}
			} catch {
			}
		}


		private static void AppendException(Mutex accessMutex, string fileName, UserImpersonation impersonation, DateTime timestamp, string message, Exception exception)
		{
			if (!IsEnabled || fileName == null || accessMutex == null) {
				return;
			}
			if (impersonation != null && !impersonation.IsInitialized) {
				WriteException (fileName, timestamp, null, "<Failed to impersonate>", message, exception);
				return;
			}
			try {
				if (accessMutex.WaitOne (1000)) {
					WriteException (fileName, timestamp, impersonation, string.Empty, message, exception);
					accessMutex.ReleaseMutex ();
				} else {
					WriteException (fileName, timestamp, impersonation, "<MUTEX TIMEOUT>", message, exception);
				}
			} catch {
			}
		}


		private static void WriteException(string fileName, DateTime timestamp, UserImpersonation impersonation, string prefix, string message, Exception exception)
		{
			try {
				message = string.Format ("{0} -- Exception of type '{1}' with message '{2}'.", message, exception.GetType ().Name, exception.Message);
				prefix = string.IsNullOrEmpty (prefix) ? string.Empty : string.Format ("({0}) ", prefix);
				string text = FormatTimestamp (timestamp);
				using (impersonation != null ? impersonation.Impersonate () : null) {
					File.AppendAllText (fileName, string.Format ("{0}{1}{2}{3}", text, prefix, message, Environment.NewLine));
					// Include the inner exceptions in the message text so they are not missed
					while (exception.InnerException != null) {
						exception = exception.InnerException;
						message = string.Format ("{0} -- Inner exception  of type '{1}' with message '{2}'.", message, exception.GetType ().Name, exception.Message);
						// Each line repeats the accumulated message, so every inner exception line
						// also contains the text of the outer exceptions.
						File.AppendAllText (fileName, string.Format ("{0}{1}{2}", text, message, Environment.NewLine));
					}
				}
			} catch {
			}
		}


		private static string FormatTimestamp(DateTime timestamp)
		{
			if (timestamp > DateTime.MinValue) {
				// Example: 9:05:03.042 is written as "[09:05:03.042] ".
				return string.Format ("[{0}:{1}:{2}.{3}] ", timestamp.Hour.ToString ("00"), timestamp.Minute.ToString ("00"), timestamp.Second.ToString ("00"), timestamp.Millisecond.ToString ("000"));
			}
			return string.Empty;
		}


		private static bool ReadIsEnabled()
		{
			RegistryKey baseKey = null;
			RegistryKey subKey = null;
			bool result = false;
			try {
				// Waits without a timeout. A process holding this mutex blocks both reads and the
				// timer.
				if (_registryMutex.WaitOne ()) {
					try {
						using (baseKey = RegistryKey.OpenBaseKey (RegistryHive.LocalMachine, RegistryView.Default)) {
							if (baseKey != null) {
								using (subKey = baseKey.OpenSubKey (_registryKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues)) {
									if (subKey != null) {
										try
										{
											object value = subKey.GetValue("DebugReportingOn");
											// The cast succeeds only for a DWORD value. Any other
											// kind throws, is caught, and leaves result false.
											if (value != null)
												result = ((int)value) == 1;
										}
										catch {}
									}
								}
							}
						}
					} catch {
					} finally {
						if (subKey != null) {
							subKey.Close ();
						}
						if (baseKey != null) {
							baseKey.Close ();
						}
						_registryMutex.ReleaseMutex ();
					}
				}
			} catch {
			}
			return result;
		}


		private static bool WriteIsEnabled(bool enabled)
		{
			RegistryKey baseKey = null;
			RegistryKey subKey = null;
			bool result = false;
			int value = enabled ? 1 : 0;
			try {
				if (_registryMutex.WaitOne ()) {
					try {
						using (baseKey = RegistryKey.OpenBaseKey (RegistryHive.LocalMachine, RegistryView.Default)) {
							if (baseKey != null) {
								using (subKey = baseKey.CreateSubKey (_registryKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
									if (subKey != null) {
										subKey.SetValue ("DebugReportingOn", value, RegistryValueKind.DWord);
										result = true;
									}
								}
							}
						}
					} catch {
					} finally {
						if (subKey != null) {
							subKey.Close ();
						}
						if (baseKey != null) {
							baseKey.Close ();
						}
						_registryMutex.ReleaseMutex ();
					}
				}
			} catch {
			}
			return result;
		}


		private static string ReadLogDirectory()
		{
			RegistryKey baseKey = null;
			RegistryKey subKey = null;
			// Used when the key or the value is missing, or when the value is blank.
			string result = "C:\\TFS";
			try {
				if (_registryMutex.WaitOne ()) {
					try {
						using (baseKey = RegistryKey.OpenBaseKey (RegistryHive.LocalMachine, RegistryView.Default)) {
							if (baseKey != null) {
								using (subKey = baseKey.OpenSubKey (_registryKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues)) {
									if (subKey != null) {
										try
										{
											string path = subKey.GetValue("DebugReportingPath") as string;
											if (!string.IsNullOrWhiteSpace(path))
												result = path;
										}
										catch {}
									}
								}
							}
						}
					} catch {
					} finally {
						if (subKey != null) {
							subKey.Close ();
						}
						if (baseKey != null) {
							baseKey.Close ();
						}
						_registryMutex.ReleaseMutex ();
					}
				}
			} catch {
			}
			return result;
		}


		private static bool WriteLogDirectory(string directory)
		{
			RegistryKey baseKey = null;
			RegistryKey subKey = null;
			bool result = false;
			try {
				if (_registryMutex.WaitOne ()) {
					try {
						using (baseKey = RegistryKey.OpenBaseKey (RegistryHive.LocalMachine, RegistryView.Default)) {
							if (baseKey != null) {
								using (subKey = baseKey.CreateSubKey (_registryKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
									if (subKey != null) {
										subKey.SetValue ("DebugReportingPath", directory, RegistryValueKind.String);
										result = true;
									}
								}
							}
						}
					} catch {
					} finally {
						if (subKey != null) {
							subKey.Close ();
						}
						if (baseKey != null) {
							baseKey.Close ();
						}
						_registryMutex.ReleaseMutex ();
					}
				}
			} catch {
			}
			return result;
		}
	}

}
