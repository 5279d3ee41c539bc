/*
 * Registers the WPF application object as the crash reporter when it is constructed, and resets
 * the working folder before normal startup runs. Both report methods return null, so crash reports
 * get no state or attachment from here.
 */
using System;
using System.Windows;
using BRANELOR.Analytics;
using BRANELOR.Cyrarex.Util;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ICrashReporter
    {
        internal App()
        {
            CrashReporting.CrashReporter = this;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            ProcessHelper.SetWorkingFolder(null);

            base.OnStartup(e);
        }
        #region ICrashReporter Members

        public String GetApplicationState(bool internalReport)
        {
            return null;
        }

        public String GetCrashReportAttachment(bool internalReport)
        {
            return null;
        }

        #endregion
    }
}
