/*
 * Appends report text to CSV files under a per-category report folder, on a queued work item so
 * callers don't wait. FileReport checks a counter file that acts as an on/off switch, asks
 * GetReportFileName for the target file, then holds a named mutex built from that path while
 * writing. Failures drop the report silently instead of throwing.
 */
using BRANELOR.Cyrarex.Util;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using BRANELOR.Analytics.Properties;
using System.IO;

namespace BRANELOR.Analytics
{
    public class UserReporting
    {
        /// <summary>
        /// Stays null if the constructor's lookup throws, and then InitializeReportDirectory's
        /// Path.Combine throws inside its try, so nothing is ever written.
        /// </summary>
        private string fileReportFolder;

        public UserReporting(string category)
        {
            try { fileReportFolder = Path.Combine(AppEnvironment.GetReportFolder(), category); }
            catch { }
        }

        public void FileReport(string report, bool append=true)
        {
            ThreadingUtil.QueueWorkItem(() =>
            {
                // Nothing is written unless the counter file's first line is exactly "1".
                if (InitializeReportDirectory())
                {
                    string reportFileName = GetReportFileName(append);
                    // Separators are replaced so the full path forms one mutex name, and writers
                    // to the same file share the lock even across processes.
                    using (Mutex mutex = new Mutex(false, reportFileName.Replace(Path.DirectorySeparatorChar, '_').Replace(Path.AltDirectorySeparatorChar, '_')))
                    {
                        try
                        {
                            // If the lock is not obtained within the timeout, or waiting throws,
                            // the report is dropped rather than blocking the worker. A lock left
                            // by a writer that died is owned now and is used.
                            if (!mutex.WaitOne(Settings.Default.Report_Timeout))
                                return;
                        }
                        catch (AbandonedMutexException)
                        {
                        }
                        catch
                        {
                            return;
                        }

                        try
                        {
                            try
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(reportFileName));
                                File.AppendAllText(reportFileName, report, Encoding.UTF8);
                            }
                            catch { }
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            });
        }

        private bool InitializeReportDirectory()
        {
            try
            {
                // A missing counter file is created holding "1", so a new folder starts enabled. A
                // file whose first line is "0" or that is empty returns false, and so does any IO
                // error.
                string fileReportUniqueProgramExecutionIDFilePath = Path.Combine(fileReportFolder, "fileReportUniqueProgramExecution.txt");
                string[] defaultCounterData = new string[] { "1" };
                if (File.Exists(fileReportUniqueProgramExecutionIDFilePath))
                    defaultCounterData = File.ReadAllLines(fileReportUniqueProgramExecutionIDFilePath);
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileReportUniqueProgramExecutionIDFilePath));
                    File.WriteAllLines(fileReportUniqueProgramExecutionIDFilePath, defaultCounterData);
                    
                }
                return defaultCounterData.Length > 0 && defaultCounterData[0] == "1";
            }
            catch { }
            return false;
        }

        private string GetReportFileName(bool append)
        {
            // Stays report.csv whenever no tempReport*.csv exists, so append has no effect then.
            string reportFileName = Path.Combine(fileReportFolder, "report.csv");
            try
            {
                if (Directory.Exists(fileReportFolder))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(fileReportFolder);
                    FileInfo[] availableReports = dirInfo.GetFiles("tempReport*.csv");
                    if (availableReports.Length > 0)
                    {
                        // The index is the count of matching files, which matches the newest file
                        // only if they run from 1 without gaps. For example, tempReport1.csv and
                        // tempReport2.csv give tempReport2.csv.
                        reportFileName = Path.Combine(fileReportFolder, "tempReport" + availableReports.Length + ".csv");

                        FileInfo f = availableReports.FirstOrDefault(x => x.FullName == reportFileName);
                        // Moves to the next number when append is false or the current file
                        // exceeds Max_Report_Size. For example, an oversized tempReport2.csv
                        // yields tempReport3.csv. Text is still appended either way.
                        if (!append || (f != null && f.Length > Settings.Default.Max_Report_Size))
                        {
                            reportFileName = Path.Combine(fileReportFolder, "tempReport" + (availableReports.Length + 1) + ".csv");
                        }
                    }
                }
            }
            catch { }
            return reportFileName;
        }
    }
}
