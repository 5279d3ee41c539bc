/*
 * A WPF window that shows a crash report text and an optional attached file for the entry
 * application. It lets the user copy the file to the clipboard as a file drop. It sends the report
 * by putting it on the clipboard and opening a URL built from the app name and a configured body
 * text. Its SkipCrashReport dependency property mirrors the inverse of
 * CrashReporting.GenerateCrashReports: the constructor seeds it from that flag and the change
 * callback writes user edits back. Closing the window saves settings.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using BRANELOR.Cyrarex.Util;
using BRANELOR.Analytics.Properties;
namespace BRANELOR.Analytics
{
    public partial class CrashReportDialog : Window
    {
        /// <summary>
        /// The registered names come from StringResources.DecodeString; XAML bindings find these
        /// properties by that registered name, not by the wrapper property name.
        /// </summary>
        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register(StringResources.DecodeString(-101520412), typeof(string), typeof(CrashReportDialog));
        public static readonly DependencyProperty ReportProperty = DependencyProperty.Register(StringResources.DecodeString(-101520618), typeof(string), typeof(CrashReportDialog));
        public static readonly DependencyProperty AttachedFileProperty = DependencyProperty.Register(StringResources.DecodeString(-101520637), typeof(string), typeof(CrashReportDialog));
        public static readonly DependencyProperty HasAttachedFileProperty = DependencyProperty.Register(StringResources.DecodeString(-101520586), typeof(bool), typeof(CrashReportDialog), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Only SkipCrashReport has a change callback, and WPF invokes it only when the value
        /// actually changes from the default false or a later value.
        /// </summary>
        public static readonly DependencyProperty SkipCrashReportProperty = DependencyProperty.Register(StringResources.DecodeString(-101520600), typeof(bool), typeof(CrashReportDialog), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnSkipCrashReportChanged)));
        public string AppName
        {
            get
            {
                return (string)GetValue(AppNameProperty);
            }
            set
            {
                SetValue(AppNameProperty, value);
            }
        }
        public string Report
        {
            get
            {
                return (string)GetValue(ReportProperty);
            }
            set
            {
                SetValue(ReportProperty, value);
            }
        }
        public string AttachedFile
        {
            get
            {
                return (string)GetValue(AttachedFileProperty);
            }
            set
            {
                SetValue(AttachedFileProperty, value);
            }
        }
        public bool HasAttachedFile
        {
            get
            {
                return (bool)GetValue(HasAttachedFileProperty);
            }
            set
            {
                SetValue(HasAttachedFileProperty, value);
            }
        }
        public bool SkipCrashReport
        {
            get
            {
                return (bool)GetValue(SkipCrashReportProperty);
            }
            set
            {
                SetValue(SkipCrashReportProperty, value);
            }
        }
        internal CrashReportDialog(string report, string attachedFile)
        {
            this.AppName = AppEnvironment.GetAppName(false);
            this.Report = report;
            this.AttachedFile = attachedFile;
            // HasAttachedFile is derived once here; assigning AttachedFile later does not update
            // it.
            this.HasAttachedFile = !string.IsNullOrEmpty(this.AttachedFile);
            // When the flag is false this sets true, which runs OnSkipCrashReportChanged and
            // writes back the same false value, so construction leaves GenerateCrashReports
            // unchanged.
            this.SkipCrashReport = !CrashReporting.GenerateCrashReports;
            this.InitializeComponent();
        }
        private static void OnSkipCrashReportChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CrashReportDialog crashReportDialog = o as CrashReportDialog;
            if (crashReportDialog != null)
            {
                // A checkbox bound to SkipCrashReport therefore switches crash report generation
                // immediately, not only when the dialog closes.
                CrashReporting.GenerateCrashReports = !crashReportDialog.SkipCrashReport;
            }
        }
        private void OnCopyAttachedFileClick(object sender, RoutedEventArgs e)
        {
            StringCollection files = new StringCollection();
            files.Add(this.AttachedFile);
            try
            {
                // Clipboard calls can throw while another process holds the clipboard; the failure
                // is ignored and the click has no effect.
                Clipboard.SetFileDropList(files);
            }
            catch (Exception)
            {
            }
        }
        private void OnSendReportClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The report goes to the clipboard first so it can be pasted into the message
                // opened below; a clipboard failure does not stop the URL from opening.
                Clipboard.SetText(this.Report);
            }
            catch (Exception)
            {
            }
            try
            {
                // The URL combines a decoded format, a decoded argument, the app name without
                // extension and the configured Report_EMail_Body; any failure building or opening
                // it is swallowed.
                string url = string.Format(StringResources.DecodeString(-101520574), StringResources.DecodeString(-101520747), AppEnvironment.GetAppName(true), Settings.Default.Report_EMail_Body);
                URLHelper.OpenUrl(url);
            }
            catch
            {
            }
        }
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
        private void OnDialogClosed(object sender, EventArgs e)
        {
            // Writes Settings.Default when the window closes; errors are swallowed inside
            // SaveSettings.
            AppEnvironment.SaveSettings();
        }
    }
}
