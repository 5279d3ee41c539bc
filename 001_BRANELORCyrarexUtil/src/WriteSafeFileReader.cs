using System;
using System.IO;

namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Static class to read a file that may be written by another process
  /// </summary>
  public static class WriteSafeFileReader
  {
    /// <summary>
    /// Reads a file which may be being written by another process. 
    /// This is very useful when watching an existing log file for updates, but other applications
    /// are appending data into the same file. 
    /// </summary>
    /// <param name="path">File path</param>
    /// <param name="noExceptions">If true, errors are swallowed and an empty string is returned</param>
    /// <returns>The contents of file or empty string if none</returns>
    public static string ReadAllText(string path, bool noExceptions = true)
    {
      try
      {
        // ReadWrite sharing lets the open succeed while another process still has the file open
        // for writing. Delete sharing also lets that process rename or delete the file during the
        // read.
        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        {
          using (StreamReader sr = new StreamReader(fs))
          {
            return sr.ReadToEnd();
          }
        }
      }
      catch (Exception ex)
      {
        if (!noExceptions)
          throw ex;
        // Any failure, including a missing file or denied access, returns an empty string. Callers
        // cannot tell a failure from an empty file.
        return string.Empty;
      }
    }
  }
}
