/*
 * Walks a directory tree depth-first, calling the directory callback on each directory, then the
 * file callback on each of its files, and then recursing into subdirectories when Recursive is
 * set. The callbacks' directives steer the walk, and the bool result turns false on StopFail or on
 * any caught exception anywhere in the tree.
 */
using System;
using System.IO;

namespace BRANELOR.Cyrarex.Util
{
    public static class DirectoryRecursor
    {
        public delegate void ReportingCallback(string Message);

        public delegate DirectoryRecursorDirective FileCallback(string FileName, object Extra, ReportingCallback ReportingCallback);

        public delegate DirectoryRecursorDirective DirectoryCallback(string DirectoryName, object Extra, ReportingCallback ReportingCallback);



        /// <summary>
        /// Performs a file/directory walking technique on StartDir 
        /// </summary>
        /// 
        /// <returns>
        /// True on Success, false on failure that should abort execution
        /// file enumeration errors do not cause a failure by themselves
        /// </returns>
        /// 
        public static bool Process(string StartDir, FileCallback FileCallback, DirectoryCallback DirectoryCallback, ReportingCallback ReportingCallback, object Extra, bool Recursive)
        {
            bool result = true;

            // With neither callback there is nothing to do, so the call reports failure at once.
            if (FileCallback == null && DirectoryCallback == null)
                return false;

            try
            {

                if (DirectoryCallback != null)
                {
                    DirectoryRecursorDirective retval = DirectoryCallback(StartDir, Extra, ReportingCallback);

                    // SkipRestOfDirectory and Stop from the directory callback skip this
                    // directory's files and subdirectories but return true, so a parent call goes
                    // on with this directory's siblings.
                    if (retval == DirectoryRecursorDirective.SkipRestOfDirectory || retval == DirectoryRecursorDirective.Stop)
                        return result;
                    if (retval == DirectoryRecursorDirective.StopFail)
                        return false;
                }

                if (FileCallback != null)
                {
                    var files = Directory.GetFiles(StartDir);

                    foreach (var fi in files)
                    {
                        var retval = FileCallback(fi, Extra, ReportingCallback);
                        // SkipRestOfDirectory from a file callback skips only the remaining files;
                        // subdirectories are still walked.
                        if (retval == DirectoryRecursorDirective.SkipRestOfDirectory)
                            break;
                        // Stop ends only this call; an enclosing call keeps looping over its other
                        // subdirectories.
                        if (retval == DirectoryRecursorDirective.Stop)
                            return result;
                        if (retval == DirectoryRecursorDirective.StopFail)
                            return false;

                    }
                }

                var dirs = Directory.GetDirectories(StartDir);

                foreach (var di in dirs)
                {
                    bool boolSkipDir = false;

                    if (Recursive && !boolSkipDir)
                    {
                        // Process is evaluated before "&& result", so every subdirectory is still
                        // visited after an earlier failure, and a false result is kept.
                        result = Process(di, FileCallback, DirectoryCallback, ReportingCallback, Extra, Recursive) && result;
                    }
                }
            }
            catch (Exception e)
            {
                if (ReportingCallback != null)
                {
                    string strOut = string.Format("Exception {0} encountered processing directory \"{1}\"", e.GetType().ToString(), StartDir);
                    ReportingCallback(strOut);
                }
                // An exception such as denied access ends this directory only; the parent records
                // false and continues with its siblings.
                result = false;
            }

            return result;
        }
    }
}
