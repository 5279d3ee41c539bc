/*
 * Static helpers for paths, files, folders and text lines, built on System.IO and on regular
 * expressions compiled once in the static constructor. Path text usually passes through
 * StripQuotes and IsValidPath before it is changed. NormalizePath is the common end point:
 * ResolveFileRelativeFilePath and ReverseRelativePath hand their joined paths to it.
 * GetRelativePath and ReverseRelativePath convert in opposite directions between a rooted path and
 * a path relative to a root. The remaining helpers copy directory trees, pick unused names, toggle
 * file attributes, turn wildcard lists into a Regex and expand tabs.
 */
namespace BRANELOR.Cyrarex.Util.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class CommonOperations
    {
        /// <summary>
        /// Separator characters of the platform with Regex.Escape applied, so that a backslash
        /// separator is matched literally instead of starting an escape; only the static
        /// constructor reads them.
        /// </summary>
        private static readonly string dsSeparatorEscapedString;
        private static readonly string dsAltSeparatorEscapedString;
        private static readonly string dsVolumeEscapedString;
        private static readonly Regex winAbsolutePathRegex;
        private static readonly Regex winAbsolutePathNetworkRegex;
        private static readonly Regex winAltAbsolutePathRegex;
        private static readonly Regex winAltAbsolutePathNetworkRegex;
        private static readonly Regex quotesLineMatcher;

        /// <summary>
        /// Runs once before the class is first used; each pattern is assembled from the escaped
        /// strings set at its top, so those three assignments must come first.
        /// </summary>
        static CommonOperations()
        {
            dsSeparatorEscapedString = Regex.Escape(Path.DirectorySeparatorChar.ToString());
            dsAltSeparatorEscapedString = Regex.Escape(Path.AltDirectorySeparatorChar.ToString());
            dsVolumeEscapedString = Regex.Escape(Path.VolumeSeparatorChar.ToString());

            // Matches a drive-letter path such as "c:\x" or "C:\x".
            CommonOperations.winAbsolutePathRegex = new Regex(@"^[a-z]" + dsVolumeEscapedString + dsSeparatorEscapedString, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // Matches two separators followed by a non-separator, at the start or after a
            // backslash, as in the network path \\server\share.
            CommonOperations.winAbsolutePathNetworkRegex = new Regex(@"(^|\\)" + dsSeparatorEscapedString + dsSeparatorEscapedString + @"[^" + dsSeparatorEscapedString + @"]", RegexOptions.Compiled);
            CommonOperations.winAltAbsolutePathRegex = new Regex(@"^[a-z]" + dsVolumeEscapedString + dsAltSeparatorEscapedString, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            CommonOperations.winAltAbsolutePathNetworkRegex = new Regex(@"(^|\\)" + dsAltSeparatorEscapedString + dsAltSeparatorEscapedString + @"[^" + dsAltSeparatorEscapedString + @"]", RegexOptions.Compiled);
            // Matches a whole line that opens and closes with a double quote, with whitespace
            // allowed outside the quotes; the value group is greedy, so "a" or "b" captures a" or
            // "b.
            CommonOperations.quotesLineMatcher = new Regex("^\\s*(?<quote>[\\\"])(?<value>.*)\\k<quote>\\s*$", RegexOptions.Compiled);
        }

        /// <summary>
        /// Returns only the chosen name, not a full path; GetNextAvailableFileOrFolderName does the
        /// numbering.
        /// </summary>
        public static string GetNextAvailableFileName(string directory, string nameBase)
        {
            return CommonOperations.GetNextAvailableFileOrFolderName(directory, nameBase, true);
        }

        public static string GetNextAvailableFolderName(string directory, string nameBase)
        {
            return CommonOperations.GetNextAvailableFileOrFolderName(directory, nameBase, false);
        }

        /// <summary>
        /// Copies the files of sourceDirName into targetDirName, creating the target if needed, and
        /// recurses into each subdirectory when copySubDirs is set. The result starts as verifyCopy
        /// and is only ever ANDed, so without verification it is always false. With verification it
        /// is true only if the target folder and every copied file exist afterwards, in this folder
        /// and in all recursive calls.
        /// </summary>
        public static bool CopyDirectory(
            string sourceDirName,
            string targetDirName,
            bool copySubDirs,
            bool verifyCopy = false)
        {
            bool ret = verifyCopy;

            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            // A missing source throws before anything is created at the target.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(targetDirName))
            {
                Directory.CreateDirectory(targetDirName);
            }

            if (verifyCopy)
            {
                ret = Directory.Exists(targetDirName);
            }

            // Get the files in the directory and copy them to the new location.
            foreach (FileInfo file in dir.GetFiles())
            {
                string temppath = Path.Combine(targetDirName, file.Name);
                // Overwrite is false, so a file already present at the target makes CopyTo throw
                // and stops the copy partway, leaving the files copied before it in place.
                file.CopyTo(temppath, false);

                if (verifyCopy)
                {
                    ret &= File.Exists(temppath);
                }
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dir.GetDirectories())
                {
                    // Each subdirectory keeps its own name under the target, and copySubDirs and
                    // verifyCopy are passed down unchanged.
                    ret &= CommonOperations.CopyDirectory(subdir.FullName, Path.Combine(targetDirName, subdir.Name), copySubDirs, verifyCopy);
                }
            }

            return ret;
        }

        /// <summary>
        /// Resolves a file reference found inside containerFile. Surrounding spaces, tabs and
        /// double quotes are trimmed, a relative reference is joined to the container's folder, and
        /// the result is normalised. Example: container C:\p\proj.x and reference "..\lib\a.h" give
        /// C:\p\..\lib\a.h, which NormalizePath turns into C:\lib\a.h. Any exception, including one
        /// from a null argument, yields null.
        /// </summary>
        public static string ResolveFileRelativeFilePath(string fileReference, string containerFile)
        {
            string ret = null;

            try
            {
                fileReference = fileReference.Trim(new char[] { ' ', '\t', '"' });
                if (!Path.IsPathRooted(fileReference))
                {
                    fileReference = Path.Combine(Path.GetDirectoryName(containerFile), fileReference);
                }

                ret = CommonOperations.NormalizePath(fileReference);
            }
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// Returns null or whitespace input unchanged and returns null for a path that IsValidPath
        /// rejects. Rooted paths go to Path.GetFullPath, which resolves . and .. and throws on bad
        /// input; that exception becomes null. Relative paths are resolved purely as text, without
        /// touching the file system or the current directory.
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            path = CommonOperations.StripQuotes(path);

            if (!CommonOperations.IsValidPath(path))
            {
                return null;
            }

            if (Path.IsPathRooted(path))
            {
                try
                {
                    return Path.GetFullPath(path);
                }
                catch
                {
                    return null;
                }
            }

            // Builds the result as a stack. A . is dropped, and a .. pops the last real component.
            // A .. with nothing to pop, or with only earlier .. entries before it, is kept.
            // Example: a/./b/../c gives [a, c], while ../../x stays [.., .., x].
            List<string> pathComponents = new List<string>();
            foreach (string pc in path.Split(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar))
            {
                if (pc == ".")
                {
                }
                else if (pc == "..")
                {
                    if (pathComponents.Count > 0 && pathComponents.Last() != "..")
                    {
                        pathComponents.RemoveAt(pathComponents.Count - 1);
                    }
                    else
                    {
                        pathComponents.Add(pc);
                    }
                }
                else
                {
                    pathComponents.Add(pc);
                }
            }

            // Path.Combine joins with the platform separator, so a/b comes back as a\b on Windows;
            // a/.. leaves an empty list and yields the empty string.
            string cleanPath = string.Empty;
            foreach (string pc in pathComponents)
            {
                cleanPath = Path.Combine(cleanPath, pc);
            }

            return cleanPath;
        }

        /// <summary>
        /// Appends extension to path unless the path already ends in it, ignoring case, and keeps
        /// surrounding double quotes if the input had them. Example: "report" with txt returns
        /// "report.txt" with the quotes restored, while a.TXT with .txt is returned as it is. Empty
        /// or invalid arguments, or a path that IsValidPath rejects, return path untouched.
        /// </summary>
        public static string EnsureExtension(string path, string extension)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            if (String.IsNullOrWhiteSpace(extension) || !CommonOperations.IsValidFileOrFolderName(extension))
            {
                return path;
            }

            bool lineQuoted = CommonOperations.IsQuotedLine(path);
            string pathLocal = CommonOperations.StripQuotes(path);
            if (!CommonOperations.IsValidPath(pathLocal))
            {
                return path;
            }

            // A leading dot is added when missing so that the comparison with Path.GetExtension,
            // whose result includes the dot, can match.
            extension = extension.Trim();
            if (!String.IsNullOrWhiteSpace(extension))
            {
                if (extension.FirstOrDefault() != '.')
                {
                    extension = "." + extension;
                }

                if (!Path.GetExtension(pathLocal).Equals(extension, StringComparison.OrdinalIgnoreCase))
                {
                    pathLocal += extension;
                }
            }

            if (lineQuoted)
            {
                return String.Format("\"{0}\"", pathLocal);
            }

            return pathLocal;
        }

        /// <summary>
        /// Makes path relative to root. Trailing separators are dropped from both first. A relative
        /// path is returned unchanged, and a path equal to root gives ".". All comparisons ignore
        /// case. A path outside root gives null unless allowOutsideRoot is set.
        /// </summary>
        public static string GetRelativePath(string path, string root, bool allowOutsideRoot)
        {
            path = path.TrimEnd(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
            root = root.TrimEnd(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });

            if (!Path.IsPathRooted(path))
            {
                return path;
            }

            if (path.Equals(root, StringComparison.OrdinalIgnoreCase))
            {
                return ".";
            }

            // Root must be followed by a separator in path, so root "C:\ab" does not hold
            // "C:\abc\d".
            if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (path[root.Length] == Path.DirectorySeparatorChar || path[root.Length] == Path.AltDirectorySeparatorChar))
            {
                return path.Substring(root.Length).TrimStart(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            }

            if (allowOutsideRoot)
            {
                // Compares the components both paths share from the start; diffCount ends up as
                // the count of shared components. Example: root C:\a\b and path C:\a\c\d share C:
                // and a (2), so one .. climbs out of b, then c and d are appended, giving ..\c\d.
                // Paths on different drives share nothing and return null.
                string[] parentPathComponents = root.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                string[] childPathComponents = path.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

                int parentCompsCount = parentPathComponents.Count();
                int childCompsCount = childPathComponents.Count();

                int diffCount = 0;
                for (int i = 0; i < parentCompsCount && i < childCompsCount; i++)
                {
                    if (!parentPathComponents[i].Equals(childPathComponents[i], StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }

                    diffCount++;
                }

                /*
                 * DiffCount is at least 1 because if the path is not a subpath of the root, then
                 * at least the drive letter is different. At least 2 if network or no drive letter.
                 */
                if (diffCount < 1)
                {
                    return null;
                }

                string ret = string.Empty;
                for (int i = 0; i < parentCompsCount - diffCount; i++)
                {
                    ret = Path.Combine("..", ret);
                }

                for (int i = diffCount; i < childCompsCount; i++)
                {
                    ret = Path.Combine(ret, childPathComponents[i]);
                }

                return ret;
            }

            return null;
        }

        /// <summary>
        /// Inverse of GetRelativePath: joins a relative path onto a rooted root and normalises the
        /// result. Returns null if either argument is null, if path is rooted or if root is not.
        /// The joined result is rooted, so NormalizePath resolves it with Path.GetFullPath;
        /// example: root C:\a\b and path ..\c give C:\a\c.
        /// </summary>
        public static string ReverseRelativePath(string path, string root)
        {
            if (path == null || root == null)
            {
                return null;
            }

            if (Path.IsPathRooted(path) || !Path.IsPathRooted(root))
            {
                return null;
            }

            path = path.Trim();
            root = root.Trim();

            // A backslash is inserted only when root does not already end in a separator, so the
            // separator is never doubled.
            string ret = (root.EndsWith(Path.AltDirectorySeparatorChar.ToString()) || root.EndsWith(Path.DirectorySeparatorChar.ToString())) ? root + path : root + "\\" + path;

            return CommonOperations.NormalizePath(ret);
        }

        /// <summary>
        /// Sets or clears only the Hidden flag and leaves every other attribute as it was. It
        /// returns early when the flag already has the requested state. Any exception, such as one
        /// for a missing file, is swallowed, so the call never throws.
        /// </summary>
        public static void SetHiddenAttribute(string fileName, bool isHidden)
        {
            try
            {
                FileAttributes attribs = File.GetAttributes(fileName);
                if (isHidden == ((attribs & FileAttributes.Hidden) != 0))
                {
                    return;
                }

                if (isHidden)
                {
                    File.SetAttributes(fileName, attribs | FileAttributes.Hidden);
                }
                else
                {
                    // Clearing ANDs the attributes with a mask of the other listed flags, which
                    // leaves Hidden out.
                    File.SetAttributes(
                        fileName,
                        attribs &
                        (FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive | FileAttributes.Device | FileAttributes.Normal | FileAttributes.Temporary | FileAttributes.SparseFile | FileAttributes.ReparsePoint | FileAttributes.Compressed | FileAttributes.Offline | FileAttributes.NotContentIndexed | FileAttributes.Encrypted));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets or clears only the ReadOnly flag. It makes no change when the flag already has the
        /// requested state and swallows any exception.
        /// </summary>
        public static void SetReadOnlyAttribute(string fileName, bool isReadOnly)
        {
            try
            {
                FileAttributes attribs = File.GetAttributes(fileName);
                if (isReadOnly == ((attribs & FileAttributes.ReadOnly) != 0))
                {
                    return;
                }

                if (isReadOnly)
                {
                    File.SetAttributes(fileName, attribs | FileAttributes.ReadOnly);
                }
                else
                {
                    // The mask lists the other flags without ReadOnly, so only that flag is
                    // cleared.
                    File.SetAttributes(
                        fileName,
                        attribs &
                        (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive | FileAttributes.Device | FileAttributes.Normal | FileAttributes.Temporary | FileAttributes.SparseFile | FileAttributes.ReparsePoint | FileAttributes.Compressed | FileAttributes.Offline | FileAttributes.NotContentIndexed | FileAttributes.Encrypted));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stricter than Path.IsPathRooted. The path must also start with a drive letter, the
        /// volume separator and a separator of either kind, or carry a double-separator network
        /// prefix. So C:\x and \\server\share pass, while \x and C:x, which are rooted, return
        /// false.
        /// </summary>
        public static bool IsPathAbsolute(string path)
        {
            if (!Path.IsPathRooted(path))
            {
                return false;
            }

            return CommonOperations.winAbsolutePathRegex.IsMatch(path) ||
                CommonOperations.winAbsolutePathNetworkRegex.IsMatch(path) ||
                CommonOperations.winAltAbsolutePathRegex.IsMatch(path) ||
                CommonOperations.winAltAbsolutePathNetworkRegex.IsMatch(path);
        }

        /// <summary>
        /// Checks a path as text only. A leading \\localhost\, \\\ or \\ prefix and one trailing
        /// separator are removed first. No invalid path characters may then remain, and every
        /// component between separators must be a valid file or folder name. The first component of
        /// a rooted path, such as C:, is skipped because a colon is not allowed in a name. Empty
        /// components fail, so a//b is invalid.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            // if the path is a network path then remove it
            if (path.StartsWith(@"\\localhost\", StringComparison.OrdinalIgnoreCase))
            {
                // 12 is the length of the \\localhost\ prefix.
                path = path.Substring(12);
            }
            else if (path.StartsWith(@"\\\"))
            {
                path = path.Substring(3);
            }
            else if (path.StartsWith(@"\\"))
            {
                path = path.Substring(2);
            }

            if (path.Last() == Path.DirectorySeparatorChar || path.Last() == Path.AltDirectorySeparatorChar)
            {
                path = path.Substring(0, path.Length - 1);
            }

            if (-1 != path.IndexOfAny(Path.GetInvalidPathChars()))
            {
                return false;
            }

            IEnumerable<string> pathComponents = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (Path.IsPathRooted(path))
            {
                pathComponents = pathComponents.Skip(1);
            }

            return null == pathComponents.FirstOrDefault(IsInvalidPathComponent);
        }

        /// <summary>
        /// False for null, empty or whitespace, or when any character from
        /// Path.GetInvalidFileNameChars is present; separators are among those characters, so a
        /// name containing a path fails.
        /// </summary>
        public static bool IsValidFileOrFolderName(string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            return -1 == name.IndexOfAny(Path.GetInvalidFileNameChars());
        }

        /// <summary>
        /// Throws on null. With ignoreSpaces the line is trimmed first, though the pattern already
        /// tolerates whitespace outside the quotes.
        /// </summary>
        public static bool IsQuotedLine(string line, bool ignoreSpaces = true)
        {
            if (line == null)
            {
                throw new ArgumentNullException(nameof(line));
            }

            if (ignoreSpaces)
            {
                line = line.Trim();
            }

            return CommonOperations.quotesLineMatcher.IsMatch(line);
        }

        /// <summary>
        /// Returns the text between a pair of enclosing double quotes, trimmed again when
        /// trimInside is set; an unquoted line is returned trimmed but otherwise unchanged.
        /// Example: ` " a b " ` gives a b.
        /// </summary>
        public static string StripQuotes(string line, bool trimInside = true)
        {
            line = line.Trim();
            Match m = CommonOperations.quotesLineMatcher.Match(line);
            int valueIndex = CommonOperations.quotesLineMatcher.GroupNumberFromName("value");
            if (m.Success)
            {
                line = m.Groups[valueIndex].Captures[0].Value;
                if (trimInside)
                {
                    line = line.Trim();
                }
            }

            return line;
        }

        /// <summary>
        /// Parts separated by "|" are ORed together. A part with no "*" or "?" becomes "*part*", so
        /// "abc" matches any name that contains "abc". An empty or null input produces "(^|\\)(?:)$".
        /// </summary>
        public static Regex WildcardToRegex(string wildcard)
        {
            if (wildcard == null)
            {
                wildcard = string.Empty;
            }

            // Parts are trimmed, and duplicate and blank parts are dropped, so a wildcard made
            // only of blanks and pipes gives the same empty alternation as null.
            IEnumerable<string> wildcards = wildcard.Split('|').Select(w => w.Trim()).Distinct().Where(w => !String.IsNullOrWhiteSpace(w));
            StringBuilder regexString = new StringBuilder(@"(^|\\)(?:");
            int prefixLength = regexString.Length;

            // Iterate over the wildcards splitted by '|' (OR)
            foreach (var wc in wildcards)
            {
                // Iterate through the wildcards.
                string pattern = wc;
                if (!wc.Contains('*', '?'))
                {
                    pattern = "*" + wc + "*";
                }

                // Parts after the first are joined with '|'.
                if (regexString.Length > prefixLength)
                {
                    regexString.Append('|');
                }

                // Example: *.txt|log builds (^|\\)(?:.*\.txt|.*log.*)$, anchored at the start or
                // after any backslash and always at the end.
                regexString.Append(
                    Regex.Escape(pattern).Replace(@"\*", @".*").Replace(@"\?", "."));
            }

            // Regex.Escape() will escape the *'s and the ?'s, replacing them with \* and \?, so replace them back with .* and . respectively
            regexString.Append(")$");
            // IgnoreCase lets FILE.TXT match *.txt.
            return new Regex(regexString.ToString(), RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Expands tabs in place, replacing each tab with spaces up to the next tab stop, which is
        /// a multiple of tabSpacing columns. A null list or a tabSpacing below 2 leaves everything
        /// unchanged. Null entries are skipped, and lines without tabs keep the same string.
        /// </summary>
        public static void RemoveTabs(List<string> lines, int tabSpacing = 8)
        {
            if (lines == null || tabSpacing < 2)
            {
                return;
            }

            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i] == null)
                {
                    continue;
                }

                if (lines[i].Contains('\t'))
                {
                    StringBuilder strb = new StringBuilder();
                    char[] chars = lines[i].ToCharArray();
                    int cursorPos = 0;
                    for (int j = 0; j < chars.Length; j++)
                    {
                        if (chars[j] == '\t')
                        {
                            // Example with tabSpacing 8: in ab<tab>c the tab sits at column 2, so
                            // 8 - 2 % 8 = 6 spaces are added and c lands at column 8; a tab at
                            // column 8 adds a full 8 spaces.
                            int sc = tabSpacing - cursorPos % tabSpacing;
                            strb.Append(new string(' ', sc));
                            cursorPos += sc;
                        }
                        else
                        {
                            strb.Append(chars[j]);
                            cursorPos++;
                        }
                    }

                    lines[i] = strb.ToString();
                }
            }
        }

        /// <summary>
        /// Tries nameBase first, then baseName(1), baseName(2) and so on, until no entry of that
        /// name exists in directory. For files the extension is kept after the number. Example: if
        /// log.txt and log(1).txt exist, log(2).txt is returned. For folders the whole name is the
        /// base, so a.b becomes a.b(1).
        /// </summary>
        private static string GetNextAvailableFileOrFolderName(string directory, string nameBase, bool isFile)
        {
            string baseName = isFile ? Path.GetFileNameWithoutExtension(nameBase) : Path.GetFileName(nameBase);
            string ext = Path.GetExtension(nameBase);

            int n = 1;
            string newName = nameBase;

            if (isFile)
            {
                while (File.Exists(Path.Combine(directory, newName)))
                {
                    newName = String.Format("{0}({1}){2}", baseName, n++, (ext.Length > 0 ? ext : String.Empty));
                }

                return newName;
            }

            while (Directory.Exists(Path.Combine(directory, newName)))
            {
                newName = String.Format("{0}({1})", baseName, n++);
            }

            return newName;
        }

        /// <summary>
        /// Predicate for the FirstOrDefault in IsValidPath: a component counts as invalid when it
        /// is blank or holds an invalid name character.
        /// </summary>
        private static bool IsInvalidPathComponent(string s)
        {
            return !IsValidFileOrFolderName(s);
        }
    }
}
