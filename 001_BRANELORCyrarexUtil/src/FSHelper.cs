/*
 * Wraps a file-system path in an object exposing its full path, existence, times and whether it is
 * a directory. MakeFSHelper chooses a DirectoryHelper or FileHelper for an existing path, and
 * subclasses set the properties through the protected setters and implement Update.
 */
using System;
using System.IO;

namespace BRANELOR.Cyrarex.Util
{
    public abstract class FSHelper
    {
        public abstract void Update();
        protected FSHelper()
        {

        }

        public string FullPath { get; protected set; }

        public bool Exists { get; protected set; }

        public DateTime CreationTime { get; protected set; }

        public DateTime ModificationTime { get; protected set; }

        public bool IsDirectory { get; protected set; }

        public static FSHelper MakeFSHelper(string FileOrDirPath)
        {
            // Directories are tested before files, and a path that is neither yields null rather
            // than an exception; GetFullPath itself still throws on malformed input.
            string fullPath = Path.GetFullPath(FileOrDirPath);
            if (Directory.Exists(fullPath))
                return new DirectoryHelper(fullPath);
            else if (File.Exists(fullPath))
                return new FileHelper(fullPath);
            else
                return null;
        }

        public override string ToString()
        {
            return FullPath;
        }
    }
}
