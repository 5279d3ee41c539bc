using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BRANELOR.Cyrarex.Util
{
    public class DirectoryHelper : FSHelper
    {
        DirectorySecurity _security;
        /// <summary>
        /// The path is made absolute so that the prefix checks in IsSubdirectory and IsParent
        /// compare like with like.
        /// </summary>
        public DirectoryHelper(string DirArg)
        {
            base.FullPath = Path.GetFullPath(DirArg);
            base.IsDirectory = true;

            Update();
        }

        public DirectorySecurity Security
        {
            get { return _security; }
            protected set { _security = value; }
        }

        /// <summary>
        /// Called when the object is constructed on in response to a an update.  Must be overriden.
        /// </summary>
        public override void Update()
        {
            Exists = Directory.Exists(FullPath);

            if (Exists)
            {
                Security = Directory.GetAccessControl(FullPath);
                CreationTime = Directory.GetCreationTime(FullPath);
                ModificationTime = Directory.GetLastWriteTime(FullPath);
            }
            else
            {
                Security = null;
                // A folder that does not exist gets the current time for both timestamps, not a
                // sentinel value.
                CreationTime = DateTime.Now;
                ModificationTime = DateTime.Now;
            }
        }

        /// <summary>
        /// return true if the caller is nested somewhere inside of the parameter (case is ignored)
        /// </summary>
        /// <param name="Other">The DirectoryHelper that the caller is to be compared to</param>
        /// <returns>True if the caller is nested somewhere in the parameter</returns>
        public bool IsSubdirectory(DirectoryHelper Other)
        {
            if (!IsDirectory || !Other.IsDirectory)
                throw new ArgumentException();
            
            // Other's path must be followed by a separator and more, so neither "C:\ab" nor
            // "C:\a" itself counts as nested in "C:\a".
            string other = Other.FullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return FullPath.StartsWith(other, StringComparison.OrdinalIgnoreCase) && FullPath.Length > other.Length;
        }
        public bool IsParent(DirectoryHelper Other)
        {
            if (!IsDirectory || !Other.IsDirectory)
                throw new ArgumentException();

            // Whole folder names are compared, so "C:\a" is no parent of "C:\ab". Unlike
            // IsSubdirectory, a folder is its own parent, so the importer refuses one folder as both.
            string self = this.FullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return (Other.FullPath + Path.DirectorySeparatorChar).StartsWith(self, StringComparison.OrdinalIgnoreCase);
        }

        public static string[] GetFiles(string path, string searchPattern = null, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            string[] patternArray = null;

            if (searchPattern != null)
            {
                patternArray = new string[] { searchPattern };
            }

            return GetFiles(path, patternArray, searchOption);
        }

        /// <summary>
        /// When several patterns are given, a file that matches more than one of them is listed
        /// once for each match.
        /// </summary>
        public static string[] GetFiles(string path, string[] searchPatternArray = null, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            if (searchOption == SearchOption.TopDirectoryOnly)
            {
                if (searchPatternArray == null)
                {
                    return Directory.GetFiles(path);
                }
                else if (searchPatternArray.Length == 1)
                {
                    return Directory.GetFiles(path, searchPatternArray[0]);
                }
                else
                {
                    var fileList = new List<string>();
                    foreach (var pattern in searchPatternArray)
                    {
                        fileList.AddRange(Directory.GetFiles(path, pattern));
                    }
                    return fileList.ToArray();
                }
            }
            else
            {
                // With AllDirectories the walk is done by hand, so folders that cannot be read are
                // skipped instead of stopping the whole search.
                return xGetFiles(path, searchPatternArray, null).ToArray();
            }
        }

        private static List<string> xGetFiles(string path, string searchPattern, List<string> fileList)
        {
            string[] patternArray = null;

            if (searchPattern != null)
            {
                patternArray = new string[] { searchPattern };
            }

            return xGetFiles(path, patternArray, fileList);
        }

        private static List<string> xGetFiles(string path, string[] searchPatternArray, List<string> fileList)
        {
            if (fileList == null)
            {
                fileList = new List<string>();
            }

            try
            {
                foreach (string d in Directory.EnumerateDirectories(path))
                {
                    // Subfolders are collected before the files of the current folder, so deeper
                    // files come first in the result.
                    xGetFiles(d, searchPatternArray, fileList);
                }

                // A failure here, after the subfolders were added, drops only this folder's own
                // files.
                fileList.AddRange(GetFiles(path, searchPatternArray));
            }
            catch
            {
                // Do nothing, we don't care about directories we can't view
            }

            return fileList;
        }
    }
}
