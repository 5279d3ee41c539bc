using System;
using System.IO;
using System.Reflection;
using BRANELOR.Cyrarex.Util;

namespace BRANELOR.Analytics {
	/// <summary>
	/// Defines the report generation for usage statistics
	/// </summary>
	public static class UsageStatistics {

		#region Fields

		/// <summary>
		/// Full path of the usage statistics configuration file
		/// </summary>
		private static String optFilePath;

		/// <summary>
		/// Indicates whether this session logged any stats
		/// </summary>
		private static bool logEnabled;

		/// <summary>
		/// The time the session has been started
		/// </summary>
		private static DateTime sessionStarted;

		/// <summary>
		/// The time the session has finished
		/// </summary>
		private static DateTime sessionFinished;

		/// <summary>
		/// Duration of the session
		/// </summary>
		private static TimeSpan sessionDuration;

		/// <summary>
		/// The last state the session has been in
		/// </summary>
		private static String sessionState;

		#endregion

		#region C'tor

		/// <summary>
		/// Initializes the UsageStatistics class
		/// </summary>
		static UsageStatistics() {
			// On failure optFilePath stays null. checkSettingsForWritingRights then returns false,
			// so no usage report is written.
			try {
				optFilePath = Path.Combine(AppEnvironment.GetReportFolder(), Analytics.Properties.Settings.Default.Usage_Stats_Config);
			}
			catch {
				// No application data access => no statistics => no need 
			}
		}

		#endregion

		#region Accessor Properties

		/// <summary>
		/// Determines whether the session contains valid usage statistics
		/// </summary>
		/// <value>true if the statistics are valid, false otherwise.</value>
		public static bool ContainsStats { get { return logEnabled; } }
		private static void setLogEnabled(bool val) {
			logEnabled = val;
		}

		/// <summary>
		/// Gets the date and time the session has been started.
		/// </summary>
		public static DateTime SessionStart { get { return sessionStarted; } }
		private static void setSessionStart(DateTime val) {
			sessionStarted = val;
		}

		/// <summary>
		/// Gets the date and time the session has been finished.
		/// </summary>
		public static DateTime SessionEnd { get { return sessionFinished; } }
		private static void setSessionEnd(DateTime val) {
			sessionFinished = val;
		}

		/// <summary>
		/// Gets the session duration
		/// </summary>
		public static TimeSpan SessionDuration { get { return sessionDuration; } }
		private static void setSessionDuration(TimeSpan val) {
			sessionDuration = val;
		}

		/// <summary>
		/// Gets the state the session ended in or an empty string if this session did not end
		/// </summary>
		public static String SessionState { get { return sessionState; } }
		private static void setSessionState(String val) {
			sessionState = val;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Reports session start, pending further execution
		/// </summary>
		public static void SessionStarted() {
			setSessionStart(DateTime.Now);
			setLogEnabled(true);
		}

		/// <summary>
		/// Reports session end, initiates report generation and submission
		/// </summary>
		/// <param name="isCrashed">is the session finished because of a crash</param>
		public static void SessionFinished(bool isCrashed) {
			// Without a prior SessionStarted call nothing is recorded. The crash handler's call
			// then does nothing.
			if (!ContainsStats)
				return;

			setSessionEnd(DateTime.Now);
			// The crash handler calls this before building its report, so the report's session
			// length is the value set here.
			setSessionDuration(SessionEnd.Subtract(SessionStart));
			setSessionState(isCrashed ? "Crashed" : "Normal Shutdown");
			submitUsageReport();
		}

		/// <summary>
		/// Generates a textual report with the usage statistics
		/// </summary>
		/// <returns>A report containing valid usage statistics</returns>
		public static String GenerateUsageReport() {
			// Output is three lines plus a blank separator: "<module>: <date> @<time> for
			// <duration>", then the state, then "<version>-<build>".
			return String.Format(
				"{0}: {1} @{2} for {3}\r\n" +
				"{4}\r\n" +
				"{5}-{6}\r\n" +
				Environment.NewLine,
				Assembly.GetEntryAssembly().ManifestModule.Name, AppEnvironment.FormatDate(SessionStart), AppEnvironment.FormatTime(SessionStart, false), AppEnvironment.FormatDuration(SessionDuration, false),
				SessionState,
				AppEnvironment.GetVersionString(), AppEnvironment.GetBuildConfiguration());
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Appends the usage report to the user's report file
		/// </summary>
		private static void submitUsageReport() {
			if (AppEnvironment.ReportServerExists()) {
				try {
					if (ContainsStats && checkSettingsForWritingRights()) {
						// One file per Windows user name, appended each session, so a shared
						// location collects one history per user.
						String fileName = Path.Combine(AppEnvironment.GetReportFolder(), Analytics.Properties.Settings.Default.Usage_Stats_Dir, Environment.UserName + ".report");
						Directory.CreateDirectory(Path.GetDirectoryName(fileName));
						File.AppendAllText(fileName, GenerateUsageReport());
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Checks the usage statistics settings for disk access rights
		/// </summary>
		/// <returns>True if all settings are valid, false otherwise.</returns>
		private static bool checkSettingsForWritingRights() {
			// Same opt-in rule as crash reports, but with its own file. It is created with
			// "PreLogging" on first use; any other first line or an empty file turns usage reports
			// off.
			try {
				String[] settings = { "PreLogging" };
				if (File.Exists(optFilePath))
					settings = File.ReadAllLines(optFilePath);

				else {
					Directory.CreateDirectory(Path.GetDirectoryName(optFilePath));
					File.WriteAllLines(optFilePath, settings);
				}

				return (settings.Length > 0 && settings[0] == "PreLogging");

			}
			catch { }
			return false;
		}

		#endregion
	}
}
