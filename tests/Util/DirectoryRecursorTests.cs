/*
 * Builds small temporary folder trees and walks them with DirectoryRecursor. The tests check that
 * the file and folder callbacks run, that the directive a callback returns can skip, stop or fail
 * the walk, and that DirectoryHelper judges nesting by whole folder names.
 */
using System.Collections.Generic;
using System.IO;
using BRANELOR.Cyrarex.Util;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Util
{
    public class DirectoryRecursorTests
    {
        /// <summary>
        /// Makes root/a.txt, root/sub/b.txt and root/skip/c.txt under a random temp name, so each
        /// test gets its own tree.
        /// </summary>
        private static string MakeTree()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            Directory.CreateDirectory(Path.Combine(root, "skip"));
            File.WriteAllText(Path.Combine(root, "a.txt"), "");
            File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "");
            File.WriteAllText(Path.Combine(root, "skip", "c.txt"), "");
            return root;
        }

        [Fact]
        public void WalksFilesAndFoldersAndHonoursSkipRestOfDirectory()
        {
            string root = MakeTree();
            var reached = new List<string>();
            // The second lambda handles folders; returning SkipRestOfDirectory for "skip" keeps
            // c.txt from ever reaching the file callback.
            bool ok = DirectoryRecursor.Process(root,
                (f, extra, report) => { reached.Add(Path.GetFileName(f)); return DirectoryRecursorDirective.Continue; },
                (d, extra, report) => { reached.Add(Path.GetFileName(d)); return Path.GetFileName(d) == "skip" ? DirectoryRecursorDirective.SkipRestOfDirectory : DirectoryRecursorDirective.Continue; },
                null, null, true);

            Assert.True(ok);
            Assert.Contains("a.txt", reached);
            Assert.Contains("b.txt", reached);
            Assert.Contains("skip", reached);
            Assert.DoesNotContain("c.txt", reached);
        }

        [Fact]
        public void StopEndsTheFileLoopAndStopFailReportsFailure()
        {
            string root = MakeTree();
            File.WriteAllText(Path.Combine(root, "z.txt"), "");
            int files = 0;
            // Stop after the first file ends the walk yet still counts as success, so only one of
            // a.txt and z.txt is seen.
            Assert.True(DirectoryRecursor.Process(root, (f, e, r) => { files++; return DirectoryRecursorDirective.Stop; }, null, null, null, true));
            Assert.Equal(1, files);

            Assert.False(DirectoryRecursor.Process(root, (f, e, r) => DirectoryRecursorDirective.StopFail, null, null, null, true));
            // With no callbacks at all the walk reports failure.
            Assert.False(DirectoryRecursor.Process(root, null, null, null, null, true));
        }

        [Fact]
        public void NestingGoesByWholeFolderNames()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var a = new DirectoryHelper(Path.Combine(root, "a"));
            var ab = new DirectoryHelper(Path.Combine(root, "ab"));
            Assert.True(new DirectoryHelper(Path.Combine(root, "a", "b")).IsSubdirectory(a));
            // "ab" shares the prefix "a" but is a sibling, and a folder is not its own
            // subdirectory.
            Assert.False(ab.IsSubdirectory(a));
            Assert.False(a.IsSubdirectory(a));
            Assert.False(a.IsParent(ab));
        }
    }
}
