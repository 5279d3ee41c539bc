using System;
using System.IO;
using System.Reflection;

namespace BRANELOR.Cyrarex.Util
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Makes the given folder the process's working folder; null means the folder that holds
        /// the program's executable.
        /// </summary>
        public static void SetWorkingFolder(string folder)
        {
            if (folder == null)
            {
                Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                folder = Path.GetDirectoryName(entry.Location);
            }
            Environment.CurrentDirectory = folder;
        }
    }
}
