using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BRANELOR.Cyrarex.ProjectImporter;
using BRANELOR.Cyrarex.Util;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Importer
{
    /// <summary>
    /// Writes a V7 file group (extension, text, extension, text...) as run1.* in a new folder,
    /// converts it with the given KeywordFile class (made with no Importer, as WPF types don't
    /// load under Mono), writes it as DirectoryProcessor does and returns the V8 text.
    /// </summary>
    internal static class V7Files
    {
        /// <summary>
        /// Under Mono the first call of KeywordFile.CopyAssociatedFiles throws TypeLoadException,
        /// as it calls into Importer, whose Window field can't load there; later calls run, and
        /// fail only if they reach the Importer (no test's files name associated files).
        /// </summary>
        static V7Files()
        {
            try
            {
                typeof(KeywordFile).GetMethod("CopyAssociatedFiles", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new KymKeywordFile(new FileType(), null), new object[] { new List<string>() });
            }
            catch (TargetInvocationException)
            { }
        }

        internal static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string Convert(Func<FileType, KeywordFile> make, params string[] extensionsAndTexts)
        {
            string dir = NewFolder();
            List<FileType> files = new List<FileType>();
            for (int i = 0; i < extensionsAndTexts.Length; i += 2)
            {
                string path = Path.Combine(dir, "run1" + extensionsAndTexts[i]);
                File.WriteAllText(path, extensionsAndTexts[i + 1].Replace("|", "\n"));
                files.Add(new FileType { FileHelper = new FileHelper(path) });
            }
            KeywordFile kf = make(files[0]);
            Assert.True(kf.ReadAndProcess(files));
            string output = Path.Combine(dir, "out.keyx");
            typeof(KeywordFile).Assembly.GetType("BRANELOR.Cyrarex.ProjectImporter.DirectoryProcessor")
                .GetMethod("WriteKeywordFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { kf, output });
            return File.ReadAllText(output).Replace("\r\n", "\n").Replace("\n", "|");
        }
    }
}
