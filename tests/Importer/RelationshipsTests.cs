/*
 * Checks the shipped GUI/keyword relationships: how a file's extension maps to a FileType and its
 * module, the default key-file name for a .gui file, and the associated extensions of each module.
 * It also checks how DirectoryProcessor names its output files.
 */
using System.IO;
using System.Reflection;
using BRANELOR.Cyrarex.ProjectImporter;
using Xunit;
using Relationships = BRANELOR.Cyrarex.ProjectImporter.Relationships.GuiKeywordRelationships;

namespace BRANELOR.Cyrarex.Tests.Importer
{
    public class RelationshipsTests
    {
        [Fact]
        public void ShippedRelationshipsGiveModulesDefinitiveFilesAndNeighbours()
        {
            string dir = V7Files.NewFolder();
            // The extension is matched without regard to case, so .PST is found.
            FileType pst = Relationships.GetFileType(Path.Combine(dir, "run1.PST"));
            Assert.Equal("Pst", pst.Module);
            Assert.True(pst.IsDefinitive);
            // A .sea path gives null.
            Assert.Null(Relationships.GetFileType(Path.Combine(dir, "run1.sea")));

            FileType gui = Relationships.GetFileType(Path.Combine(dir, "run1.gui"));
            Assert.True(gui.GuiFile);
            // The default key file keeps the .gui file's folder and name, with a .key extension.
            Assert.Equal(Path.Combine(dir, "run1.key"), Relationships.GetDefKeyFileName(gui));
            Assert.Equal(new[] { ".sea" }, Relationships.GetAssociatedKeyExtensions("Lft"));
            Assert.Equal(new[] { ".fil" }, Relationships.GetAssociatedKeyExtensions("His"));
        }

        [Fact]
        public void OutputPathsUseDotForKeyFilesAndDashForOthers()
        {
            MethodInfo make = typeof(KeywordFile).Assembly.GetType("BRANELOR.Cyrarex.ProjectImporter.DirectoryProcessor").GetMethod("MakeOutputFilePath");
            // A .key input gives "name.keyx".
            Assert.Equal(@"C:\V8\run1.keyx", make.Invoke(null, new object[] { @"C:\V8", "run1", ".key" }));
            // Any other extension gives "name-ext.keyx", with the extension lower-cased, here KYM
            // to kym; a trailing backslash on the folder does not double the separator.
            Assert.Equal(@"C:\V8\run1-kym.keyx", make.Invoke(null, new object[] { @"C:\V8\", "run1", ".KYM" }));
        }
    }
}
