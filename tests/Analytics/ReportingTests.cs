/*
 * Checks the Analytics library through what it leaves behind: rows in an SQLite database, values
 * under a registry key, files and folders under AnalyticsRoot's temporary folder, and
 * CrashReporting's handlers on the AppDomain's UnhandledException event. Each check reads that
 * outside state back directly instead of asking the library. The constructor reads
 * AnalyticsRoot.Path so that the registry and reporting root are redirected before any Analytics
 * type reads them. The class belongs to the "Analytics" xUnit collection, so it never runs in
 * parallel with other classes in that collection.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using BRANELOR.Analytics;
using Microsoft.Win32;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Analytics
{
    [Collection("Analytics")]
    public class ReportingTests
    {
        public ReportingTests()
        {
            // AnalyticsRoot has a static constructor, so reading its field here runs that
            // constructor first; without it, a test that touches an Analytics type first would
            // leave that type with its default paths.
            Assert.NotNull(AnalyticsRoot.Path);
        }

        private static long Select(string db, string column, string keywordFile)
        {
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + db + ";Version=3;"))
            {
                c.Open();
                SQLiteCommand cmd = new SQLiteCommand("select " + column + " from pm_analysis where keyword_file = @f", c);
                cmd.Parameters.AddWithValue("@f", keywordFile);
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// The key is opened under LocalMachine, which AnalyticsRoot moves into its temporary
        /// folder through MONO_REGISTRY_PATH when that variable is not already set. If the key is
        /// absent, OpenSubKey returns null and GetValue throws, so the test fails.
        /// </summary>
        private static object RegistryValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Analytics\\PerformanceReporting"))
                return key.GetValue(name);
        }

        [Fact]
        public void InitializeSwitchesRecordingOnAndLogsTheTimes()
        {
            string db = Path.Combine(AnalyticsRoot.Path, "perf.db");
            RuntimePerformanceReporting.Initialize(db);
            // The arguments land in two columns: 12 is read back from pp_time and 3400 from
            // analysis_time.
            RuntimePerformanceReporting.LogAnalysisTime("project.key", 12, 3400);

            Assert.True(RuntimePerformanceReporting.IsEnabled);
            Assert.Equal(3400, Select(db, "analysis_time", "project.key"));
            Assert.Equal(12, Select(db, "pp_time", "project.key"));
            // The next process reads the switch and the path back from the registry.
            Assert.Equal(db, RegistryValue("DatabasePath"));
            // Comparing with a boxed int means Enabled must be stored as an integer value, not as
            // the string "1".
            Assert.Equal(1, RegistryValue("Enabled"));
        }

        [Fact]
        public void DisabledRecordingWritesNoRowAndPersistsTheSwitch()
        {
            // A separate database file keeps the rows written by the other test out of this count.
            string db = Path.Combine(AnalyticsRoot.Path, "perf-off.db");
            RuntimePerformanceReporting.Initialize(db);
            // The switch is turned off after Initialize, so the log call below is made while
            // recording is disabled.
            RuntimePerformanceReporting.IsEnabled = false;
            RuntimePerformanceReporting.LogAnalysisTime("off.key", 1, 2);

            Assert.False(RuntimePerformanceReporting.IsEnabled);
            Assert.Equal(0, Select(db, "count(*)", "off.key"));
            // Turning recording off is also written to the registry as 0, where the next process
            // reads it.
            Assert.Equal(0, RegistryValue("Enabled"));
        }

        [Fact]
        public void UsageSessionCreatesTheOptInFileAndHonoursIt()
        {
            // The opt-in file and the Reports folder both sit under the process's report folder,
            // in UsageStats.
            string config = Path.Combine(AnalyticsRoot.AppFolder, "UsageStats", "UsageStats.cfg");
            string reports = Path.Combine(AnalyticsRoot.AppFolder, "UsageStats", "Reports");
            UsageStatistics.SessionStarted();
            // false gives "Normal Shutdown"; true further down gives "Crashed".
            UsageStatistics.SessionFinished(false);

            Assert.Equal("Normal Shutdown", UsageStatistics.SessionState);
            // On the first session the file is created holding the single line PreLogging.
            Assert.Equal(new[] { "PreLogging" }, File.ReadAllLines(config));
            Assert.True(Directory.Exists(reports));
            // The report's date and time formats come from the hidden string table, which is not
            // in the repository: the lookup throws, the write is skipped.
            Assert.Empty(Directory.GetFiles(reports));

            // Any other first line opts out: the reports folder is not made again.
            File.WriteAllLines(config, new[] { "NoLogging" });
            // Directory.Delete without the recursive flag works only because the folder was just
            // shown to be empty.
            Directory.Delete(reports);
            UsageStatistics.SessionFinished(true);
            Assert.Equal("Crashed", UsageStatistics.SessionState);
            Assert.False(Directory.Exists(reports));
        }

        /// <summary>
        /// The smallest ICrashReporter there is; only its registration is under test, so both
        /// methods return null.
        /// </summary>
        private class Reporter : ICrashReporter
        {
            public string GetApplicationState(bool internalReport) { return null; }
            public string GetCrashReportAttachment(bool internalReport) { return null; }
        }

        /// <summary>
        /// Counts only the delegates whose method is declared on CrashReporting, so handlers added
        /// by other code do not change the result; a null field means no subscribers and gives 0.
        /// </summary>
        private static int CrashHandlers()
        {
            // Mono keeps the event in a field of its name; the .NET Framework in _unhandledException.
            FieldInfo field = typeof(AppDomain).GetField("UnhandledException", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? typeof(AppDomain).GetField("_unhandledException", BindingFlags.Instance | BindingFlags.NonPublic);
            Delegate handlers = (Delegate)field.GetValue(AppDomain.CurrentDomain);
            return handlers == null ? 0 : handlers.GetInvocationList().Count(d => d.Method.DeclaringType == typeof(CrashReporting));
        }

        [Fact]
        public void RegisteringTheReporterHooksTheUnhandledExceptionEventOnce()
        {
            try
            {
                CrashReporting.CrashReporter = new Reporter();
                // A second assignment must replace the reporter without adding a second handler.
                CrashReporting.CrashReporter = new Reporter();
                Assert.Equal(1, CrashHandlers());
            }
            finally
            {
                // This runs in finally so the handler is removed even when the assertion fails,
                // leaving later tests with no hook.
                CrashReporting.CrashReporter = null;
            }
            Assert.Equal(0, CrashHandlers());
        }
    }
}
