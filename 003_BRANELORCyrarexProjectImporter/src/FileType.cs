/*
 * Describes one project file found during import: its module, whether it is a GUI or keyword file,
 * whether it heads its group as the definitive file, and the FileHelper that supplies its stub,
 * extension and time. Two orderings over these fields are offered: a LINQ sort and a comparison
 * delegate.
 */
using System.Collections.Generic;
using BRANELOR.Cyrarex.Util;
using System.Linq;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    public class FileType
    {
        public string Module { get; set; }
        public bool GuiFile { get; set; }
        public FileHelper FileHelper { get; set; }
        public bool IsDefinitive { get; set; }

        public FileType()
        {
            // FileHelper starts null and both orderings read its StubName, so it must be set
            // before an instance is sorted or compared.
            this.Module = "Unknown";
            this.GuiFile = false;
            this.FileHelper = null;
            this.IsDefinitive = false;
        }

        /// <summary>
        /// Sorts by stub, then module, definitive flag, modification time and GUI flag; because
        /// false orders before true, non-definitive and non-GUI files come first within each tie.
        /// </summary>
        public static IOrderedEnumerable<FileType> OrderFiles(IEnumerable<FileType> inFileTypes)
        {
            return inFileTypes.OrderBy(f => f.FileHelper.StubName).ThenBy(f => f.Module).
                ThenBy(f => f.IsDefinitive).ThenBy(f => f.FileHelper.ModificationTime).ThenBy(f => f.GuiFile);
        }

        /// <summary>
        /// Uses the same keys but puts definitive and GUI files first: two files with equal stub
        /// and module, one definitive, give -1 for the definitive one whatever their times.
        /// </summary>
        public static int FileTypeComparer(FileType Ft1, FileType Ft2)
        {
            BRANELOR.Cyrarex.Util.FileHelper f1 = Ft1.FileHelper;
            BRANELOR.Cyrarex.Util.FileHelper f2 = Ft2.FileHelper;
            int result = f1.StubName.CompareTo(f2.StubName);
            if (result != 0)
            {
                return result;
            }
            result = Ft1.Module.CompareTo(Ft2.Module);
            if (result != 0)
            {
                return result;
            }
            if (Ft1.IsDefinitive != Ft2.IsDefinitive)
            {
                if (!Ft1.IsDefinitive)
                {
                    return 1;
                }
                return -1;
            }
            result = f1.ModificationTime.CompareTo(f2.ModificationTime);
            if (result != 0)
            {
                return result;
            }
            if ((Ft1.GuiFile) && !(Ft2.GuiFile))
            {
                return -1;
            }
            else if (!(Ft1.GuiFile) && (Ft2.GuiFile))
            {
                return 1;
            }
            return 0;
        }
    }
}
