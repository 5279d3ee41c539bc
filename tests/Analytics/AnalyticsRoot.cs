using System;
using System.IO;
using BRANELOR.Analytics;

namespace BRANELOR.Cyrarex.Tests.Analytics
{
    /// <summary>
    /// Points the registry and the reporting root at temporary folders before any Analytics type
    /// reads them (their static constructors keep the paths).
    /// </summary>
    static class AnalyticsRoot
    {
        public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

        static AnalyticsRoot()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", System.IO.Path.Combine(Path, "registry"));
            Directory.CreateDirectory(Path);
            // The settings class is internal; its in-memory value is what the reporting code reads.
            Type settings = typeof(CrashReporting).Assembly.GetType("BRANELOR.Analytics.Properties.Settings");
            settings.GetProperty("Reporting_Server_Root").SetValue(settings.GetProperty("Default").GetValue(null), Path);
        }

        /// <summary>Report folder of this process: the root plus the entry module's name.</summary>
        public static string AppFolder
        {
            get { return System.IO.Path.Combine(Path, System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().ManifestModule.Name)); }
        }
    }
}
