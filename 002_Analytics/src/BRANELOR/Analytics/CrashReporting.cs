using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

using BRANELOR.Cyrarex.Util;

namespace BRANELOR.Analytics {
	/// <summary>
	/// Defines the crash reporting facilities
	/// </summary>
	public static class CrashReporting {

		#region Fields

		/// <summary>
		/// Timer for system resource monitoring
		/// </summary>
		private static SafeTimer crashMonitorTimer;

		/// <summary>
		/// Peak and current process resource values
		/// </summary>
		private static long hCount, hCountMax, thCount, thCountMax,
						    privMemoryUsage, privMemoryUsageMax, virtMemoryUsage, virtMemoryUsageMax, workingSetSize, workingSetSizeMax,
						    pagedMemoryUsage, pagedMemoryUsageMax, pagedSysMemoryUsage, pagedSysMemoryUsageMax, nonPagedSysMemoryUsage, nonPagedSysMemoryUsageMax;

		/// <summary>
		/// The private instance of the CrashReporter
		/// </summary>
		private static ICrashReporter crashReporter;

		/// <summary>
		/// Full path of the crash report configuration storage file
		/// </summary>
		private static String crpFilePath;

		/// <summary>
		/// Full path of the crash report statistics storage file
		/// </summary>
		private static String crsFilePath;

		/// <summary>
		/// Indicates degree of paranoia
		/// </summary>
		private static bool beSilent;

		#endregion

		#region C'Tor

		/// <summary>
		/// Initializes the CrashReporting class
		/// </summary>
		static CrashReporting() {

			// Current and peak counters all start at zero, so the first sample taken with Math.Max
			// sets the first real peak.
			hCount = thCount = privMemoryUsage = virtMemoryUsage = workingSetSize =
			pagedMemoryUsage = pagedSysMemoryUsage = nonPagedSysMemoryUsage = 0;

			hCountMax = thCountMax = privMemoryUsageMax = virtMemoryUsageMax = workingSetSizeMax =
			pagedMemoryUsageMax = pagedSysMemoryUsageMax = nonPagedSysMemoryUsageMax = 0;

			// Failures here are swallowed because a type initializer exception would make every
			// later use of CrashReporting fail. The paths then stay null, and the file helpers
			// below fail inside their own try blocks.
			try {

				crpFilePath = Path.Combine(AppEnvironment.GetReportFolder(), Analytics.Properties.Settings.Default.Crash_Report_Config);
				crsFilePath = Path.Combine(AppEnvironment.GetReportFolder(), Analytics.Properties.Settings.Default.Crash_Stats);

			} catch {
				// Cannot access application data directory, cannot do anything about it now
			}

			beSilent = false;

			// Create and start the timer
			crashMonitorTimer = new SafeTimer(timer_Tick, null, 10000);
			// The timer keeps refreshing peak values during the session, so a peak reached before
			// the crash still shows in the report even if usage later dropped.
			crashMonitorTimer.Start(true);
		}

		#endregion

		#region Accessor Properties

		/// <summary>
		/// Gets or sets the instance of the crash reporter
		/// </summary>
		public static ICrashReporter CrashReporter {
			// The handler is unsubscribed before the reporter is replaced, so it is attached at
			// most once. Setting null detaches it and turns crash handling off.
			set {
				// kill off the old one
				if (CrashReporting.crashReporter != null)
					System.AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

				CrashReporting.crashReporter = value;

				if (CrashReporting.crashReporter != null)
					System.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			}
			get { return crashReporter; }
		}

		/// <summary>
		/// Determines whether to generate a crash report or to silently die out
		/// </summary>
		/// <value><c>true</c> for generating a report, <c>false</c> otherwise.</value>
		public static Boolean GenerateCrashReports {
			// Any failure reading the settings counts as off, so the dialog is not shown.
			get {
				try {
					return Analytics.Properties.Settings.Default.GenerateCrashReports;
				}
				catch { }
				return false;
			}

			// Failures are swallowed. If only the save fails, the setting may have changed in
			// memory without being persisted.
			set {
				try {
					Analytics.Properties.Settings.Default.GenerateCrashReports = value;
					AppEnvironment.SaveSettings();
				}
				catch { }
			}
		}

		/// <summary>
		/// Suppresses only the crash dialog. Stored reports and crash stats are written regardless.
		/// </summary>
		public static Boolean SilentMode {
			get { return beSilent; }
			set { beSilent = value; }
		}

		#endregion

		#region Private And Helper Methods

		/// <summary>
		/// Monitoring function of the process resource values
		/// </summary>
		/// <param name="state">Not used</param>
		private static void timer_Tick(Object state) {
			// Only peak values are refreshed here. Current values are read once, while the report
			// is built.
			using (Process proc = Process.GetCurrentProcess()) {
				getPeakMemoryValue(proc);
			}
		}

		/// <summary>
		/// The delegate routine for CurrentDomain's crash report feature
		/// </summary>
		/// <param name="sender">Ignored</param>
		/// <param name="e">Delegate arguments, crash information</param>
		private static void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e) {

			// stop the monitoring timer
			crashMonitorTimer.Dispose();

			// Report session termination
			UsageStatistics.SessionFinished(true);

			// ExceptionObject need not be an Exception. In that case x is null, the report has no
			// exception section and saveCrashStats writes nothing.
			Exception x = e.ExceptionObject as Exception;
			// One timestamp is shared by the report text, the stats line and the report file name
			// so all three match.
			DateTime timestamp = DateTime.Now;
			String reportText = generateReport(timestamp, e.IsTerminating, x);
			try {
				// The debug copy overwrites CrashReport.log, so only the latest crash is kept
				// there.
				if (DebugReporting.IsEnabled) {
					System.String log_path = Path.Combine(DebugReporting.LogDirectory, "CrashReport.log");
					System.IO.File.WriteAllText(log_path, reportText);
				}
			}
			catch { }

			// The report is stored when the report location exists and the opt-in file allows it.
			// The return then skips the dialog. Any exception in this block falls through to the
			// dialog instead.
			if (AppEnvironment.ReportServerExists()) {
				try {
					if (checkSettingsForWritingRights()) {
						saveCrashStats(timestamp, x);
						saveCrashReport(timestamp, reportText);

						// Non-terminating errors are stored without telling the user.
						if (e.IsTerminating)
							MessageBox.Show(AppEnvironment.GetAppName(false) +
								" has encountered a fatal error and will be closed. Please contact support.",
								"Application Crash",
								MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}
				}
				catch { /* continue down the road */ }
			}
			// CrashReporter is non-null here, because this handler is only subscribed while a
			// reporter is set.
			if (GenerateCrashReports && !SilentMode) {
				CrashReportDialog dialog = new CrashReportDialog(reportText, CrashReporter.GetCrashReportAttachment(false));
				dialog.ShowDialog();
			}
		}

		/// <summary>
		/// Formats the given time stamp to a readable string value
		/// </summary>
		/// <param name="timestamp">The DateTime value to format</param>
		/// <returns>Formatted string of the given timestamp.</returns>
		public static String FormatTimeStamp(DateTime timestamp) {
			return AppEnvironment.FormatTime(timestamp, true);
		}

		/// <summary>
		/// Copies the per-user roaming-and-local config file verbatim into the report, or a
		/// placeholder when no such file exists.
		/// </summary>
		private static String generateConfig() {
			System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
			if (config.HasFile)
				return File.ReadAllText(config.FilePath);
			return "[no configuration file]";
		}

		/// <summary>
		/// Generates the date directory.
		/// </summary>
		/// <param name="timestamp">The timestamp.</param>
		/// <returns>The logging directory of the currently executed date</returns>
		private static String generateDateDirectory(DateTime timestamp) {
			// Month and day are not zero-padded, so the folders end like ...\3\7 for the 7th of
			// March.
			return Path.Combine(AppEnvironment.GetReportFolder(), Analytics.Properties.Settings.Default.Crash_Report_Dir,
				String.Format("{0}\\{1}\\{2}", timestamp.Year, timestamp.Month, timestamp.Day));
		}

		/// <summary>
		/// Generates the timestamp.
		/// </summary>
		/// <param name="timestamp">The timestamp.</param>
		/// <returns>File name in the format "hh.mm.ss.ms.log"</returns>
		private static String generateTimestamp(DateTime timestamp) {
			// Fields are not padded and Hour runs 0-23. For example, 9:05:03.042 gives
			// "9.5.3.42.log".
			String format = "{0}.{1}.{2}.{3}.log";
			return String.Format(format, timestamp.Hour, timestamp.Minute, timestamp.Second, timestamp.Millisecond);
		}

		/// <summary>
		/// Checks the settings for mandatory settings.
		/// </summary>
		/// <returns>True if all settings are valid, false otherwise.</returns>
		private static bool checkSettingsForWritingRights() {
			// Opt-in file. On first use it is created containing "PreLogging", so storing is on by
			// default. Any other first line, an empty file or any IO failure returns false.
			try {

				String[] strA = { "PreLogging" };
				if (File.Exists(crpFilePath))
					strA = File.ReadAllLines(crpFilePath);

				else {
					Directory.CreateDirectory(Path.GetDirectoryName(crpFilePath));
					File.WriteAllLines(crpFilePath, strA);
				}

				return (strA.Length > 0 && strA[0] == "PreLogging");
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Saves the crash report.
		/// </summary>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="msg">The message to store.</param>
		private static void saveCrashReport(DateTime timestamp, String msg) {
			try {

				// Errors are swallowed so the handler still reaches the message box after a failed
				// save.
				String dirPath = generateDateDirectory(timestamp);
				Directory.CreateDirectory(dirPath);

				String filename = generateTimestamp(timestamp);
				File.WriteAllText(Path.Combine(dirPath, filename), msg);

			}
			catch { }
		}

		/// <summary>
		/// Generates the crash report.
		/// </summary>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="e">The exception.</param>
		/// <returns>System.String.</returns>
		private static String generateReport(DateTime timestamp, bool crashTerminating, Exception e) {
			// If an exception occurs mid-report, what was built so far is kept and the failure
			// details are appended, so a report text is always returned.
			StringBuilder result = new StringBuilder("");

			try {

				// first, the session
				if (crashTerminating)
					result.Append("-- The application has crashed -- Shutting Down --");
				else
					result.Append("-- The application has generated a critical error --");

				// then the user-machine
				Boolean showPrivacyInfo = AppEnvironment.ReportServerExists();
				// User and machine names are included only when the report location exists. The
				// same flag is passed to the reporter's application state.
				if (showPrivacyInfo) {
					try {
						result.AppendLine();
						AppendReportLine(result, "User", System.Environment.UserName);
						AppendReportLine(result, "Machine", System.Environment.MachineName);
					}
					catch { }
				}

				// time and local settings
				result.AppendLine();
				AppendReportLine(result, "Date", AppEnvironment.FormatDate(timestamp));
				AppendReportLine(result, "Timestamp", AppEnvironment.FormatTime(timestamp, true));

				// then runtime environment
				result.AppendLine();
				AppendReportLine(result, "Application", AppEnvironment.GetAppName(false));
				AppendReportLine(result, "64-bit process", Environment.Is64BitProcess);
				AppendReportLine(result, "CLR Version", AppEnvironment.GetVersionString());
				AppendReportLine(result, "Operating System", AppEnvironment.GetBuildConfiguration());
				AppendReportLine(result, "Session Length", AppEnvironment.FormatDuration(UsageStatistics.SessionDuration, false));

				// Hardware related data
				result.AppendLine();
				foreach (KeyValuePair<String, String> cpu in SystemInfo.GetCPUNames())
					AppendReportLine(result, cpu.Key, cpu.Value);

				result.AppendLine();
				// Each graphics entry prints its name as a heading line, with its key-value
				// details beneath it.
				foreach (KeyValuePair<String, Dictionary<String, String>> adapter in SystemInfo.GetGFXDetails()) {
					AppendReportLine(result, adapter.Key, null);
					foreach (KeyValuePair<String, String> kvp in adapter.Value) {
						AppendReportLine(result, kvp.Key, kvp.Value);
					}
				}

				// Environmental settings
				result.AppendLine();
				AppendReportLine(result, "System RAM", SystemInfo.GetSystemRAMSize());
				AppendReportLine(result, "Windows Version", SystemInfo.GetWindowsVersion());
				AppendReportLine(result, "Windows Architecture", SystemInfo.GetWindowsArchitecture());
				AppendReportLine(result, "Windows Localization", SystemInfo.GetWindowsLocalization());
				AppendReportLine(result, "Culture", SystemInfo.GetCurrentCulture());
				AppendReportLine(result, "UI Culture", SystemInfo.GetCurrentUICulture());
				AppendReportLine(result, "Input Locale", SystemInfo.GetCurrentInputLocale());
				AppendReportLine(result, "System Locale", SystemInfo.GetSystemLocale());
				AppendReportLine(result, "System Codepage", SystemInfo.GetSystemLocaleCodePage());
				AppendReportLine(result, ".NET Version", RuntimeEnvironment.GetSystemVersion());

				appendProcessInformation(result);
				appendExceptionInfo(e, result);

				result.AppendLine();
				result.AppendLine("-- Application Configuration --");
				result.AppendFormat("\r\n{0}\r\n", generateConfig());

				{
					String appState = CrashReporter.GetApplicationState(showPrivacyInfo);
					// A null state adds no section.
					if (appState != null) {
						result.AppendLine();
						result.AppendFormat("\r\n{0}\r\n", appState);
					}
				}
			}
			catch (Exception ex) {
				result.AppendLine();
				result.AppendLine("-- An exception occured while generating the crash report --");
				appendExceptionInfo(ex, result);
			}

			return result.ToString();
		}

		/// <summary>
		/// Saves the crash stats.
		/// </summary>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="e">The exception.</param>
		private static void saveCrashStats(DateTime timestamp, Exception e) {

			// Only the innermost exception's message is logged.
			if (e == null)
				return;
			while (e.InnerException != null)
				e = e.InnerException;

			String msg = (e != null) ? e.Message : String.Empty;
			// The support address is masked, and line breaks become spaces, so each crash stays on
			// one line of the semicolon-separated log.
			msg = msg.Replace("support@company.example", "[support address]").
					   Replace('\r', ' ').Replace('\n', ' ');

			try {
				Directory.CreateDirectory(Path.GetDirectoryName(crsFilePath));
				File.AppendAllText(crsFilePath, String.Format(
					"{0};{1};{2};{3};{4};{5};{6};{7}" + Environment.NewLine,
					AppEnvironment.FormatDate(timestamp), AppEnvironment.FormatTime(timestamp, true),
					AppEnvironment.GetVersionString(), AppEnvironment.GetBuildConfiguration(),
					AppEnvironment.GetAppName(false), Environment.UserName, Environment.MachineName, msg));
			}
			catch { }
		}

		/// <summary>
		/// Appends the process information to a StringBuilder
		/// </summary>
		/// <param name="appendTo"></param>
		private static void appendProcessInformation(StringBuilder appendTo) {
			// Resource related information
			try {
				// Current values are read before peaks are updated from the same Process object,
				// so each reported peak is at least the actual value.
				Process prc = Process.GetCurrentProcess();
				getMemoryValues(prc);
				getPeakMemoryValue(prc);

				appendTo.AppendLine();
				// UserProcessorTime excludes kernel time; TotalProcessorTime includes it.
				AppendReportLine(appendTo, "Processor Time", prc.UserProcessorTime);
				AppendReportLine(appendTo, "Total Processor Time", prc.TotalProcessorTime);

				AppendReportLine(appendTo, "System Handles", null);
				AppendReportLine(appendTo, "", String.Format("Actual: {0} / Peak: {1}", hCount, hCountMax));
				AppendReportLine(appendTo, "Assigned Threads", String.Format("Actual: {0} / Peak: {1}", thCount, thCountMax));
				AppendReportLine(appendTo, "Memory Consumption", null);

				AppendReportLine(appendTo, "    Best-Guess Live Memory", formatKiloBytes(privMemoryUsage, privMemoryUsageMax));
				AppendReportLine(appendTo, "    WorkingSet", formatKiloBytes(workingSetSize, workingSetSizeMax));
				AppendReportLine(appendTo, "    Virtual Memory", formatKiloBytes(virtMemoryUsage, virtMemoryUsageMax));
				AppendReportLine(appendTo, "    Pagefile Usage", formatKiloBytes(pagedMemoryUsage, pagedMemoryUsageMax));
				AppendReportLine(appendTo, "    Paged System Memory", formatKiloBytes(pagedSysMemoryUsage, pagedSysMemoryUsageMax));
				AppendReportLine(appendTo, "    Non-Paged System Memory", formatKiloBytes(nonPagedSysMemoryUsage, nonPagedSysMemoryUsageMax));
			}
			catch { }
		}

		/// <summary>
		/// Recurses through the InnerExceptions of the given exception and appends formatted exception information to the given StringBuilder
		/// </summary>
		/// <param name="e">The exception for which to format</param>
		/// <param name="sb">The StringBuilder to append to</param>
		private static void appendExceptionInfo(Exception e, StringBuilder sb) {
			// Walks the inner-exception chain from the outermost exception inward. A null
			// exception appends nothing.
			while (e != null) {
				sb.AppendLine();
				AppendReportLine(sb, "Type", e.GetType().Name);
				AppendReportLine(sb, "Source", e.Source);
				AppendReportLine(sb, "Description", e.Message);
				sb.AppendFormat("Stack:\r\n{0}\r\n", e.StackTrace);
				e = e.InnerException;
			}
		}

		/// <summary>
		/// Formats the given actual and peak byte sizes as kilobytes
		/// </summary>
		/// <param name="actual">The actual byte size</param>
		/// <param name="peak">The peak byte size</param>
		/// <returns>Formatted string of both values in kilobytes</returns>
		private static string formatKiloBytes(long actual, long peak) {
			// Integer division truncates. For example, 1,536,000 bytes gives 1500 kb, and anything
			// below 1024 bytes shows 0.
			return String.Format("Actual: {0} kb / Peak: {1} kb", actual / 1024, peak / 1024);
		}

		/// <summary>
		/// Appends a new line with the formatted key and value parameters to a StringBuilder
		/// </summary>
		/// <param name="sb">StringBuilder object to append to</param>
		/// <param name="key">Key string, is suffixed by a colon and horizontal tabulator</param>
		/// <param name="value">Value string, which is suffixed by a linefeed</param>
		private static void AppendReportLine(StringBuilder sb, String key, Object value) {
			// Key plus ":\t" is left-aligned in a 35-character field. A null value prints as empty
			// text, which is how heading lines are made.
			sb.AppendFormat("{0}{1}{2}", String.Format("{0,-35}", key + ":\t"), value != null ? value : String.Empty, Environment.NewLine);
		}

		/// <summary>
		/// Reads the current process resource values
		/// </summary>
		/// <param name="proc">System.Diagnostics.Process object to evaluate</param>
		private static void getMemoryValues(Process proc) {
			hCount = proc.HandleCount;
			thCount = proc.Threads.Count;
			privMemoryUsage = proc.PrivateMemorySize64;
			pagedSysMemoryUsage = proc.PagedSystemMemorySize64;
			nonPagedSysMemoryUsage = proc.NonpagedSystemMemorySize64;
			virtMemoryUsage = proc.VirtualMemorySize64;
			workingSetSize = proc.WorkingSet64;
			pagedMemoryUsage = proc.PagedMemorySize64;
		}

		/// <summary>
		/// Reads the maximum process resource values (peak values)
		/// </summary>
		/// <param name="proc">System.Diagnostics.Process object to evaluate</param>
		private static void getPeakMemoryValue(Process proc) {
			// Handles, threads and these three memory counters keep the maximum of the sampled
			// values.
			hCountMax = Math.Max(hCountMax, proc.HandleCount);
			thCountMax = Math.Max(thCountMax, proc.Threads.Count);
			privMemoryUsageMax = Math.Max(privMemoryUsageMax, proc.PrivateMemorySize64);
			pagedSysMemoryUsageMax = Math.Max(pagedSysMemoryUsageMax, proc.PagedSystemMemorySize64);
			nonPagedSysMemoryUsageMax = Math.Max(nonPagedSysMemoryUsageMax, proc.NonpagedSystemMemorySize64);
			// These three use the process's own peak counters, so they are replaced rather than
			// compared.
			virtMemoryUsageMax = proc.PeakVirtualMemorySize64;
			workingSetSizeMax = proc.PeakWorkingSet64;
			pagedMemoryUsageMax = proc.PeakPagedMemorySize64;
		}

		#endregion
	}

}
