/*
 * Wraps a native export in V7GUILib.dll that turns one GUI file into up to three generated files,
 * and returns their paths as a list.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    internal static class GUIFileGenerator
    {
        /// <summary>
        /// Each output path is written into a caller-owned ANSI buffer whose capacity is passed
        /// beside it; the return value is read as how many buffers were filled.
        /// </summary>
        [DllImport("V7GUILib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GenerateKeywordFiles(string FileName, StringBuilder OutFile1, int LenOutFile1, StringBuilder OutFile2, int LenOutFile2, StringBuilder OutFile3, int LenOutFile3);

        internal static List<string> GenerateKeywordFiles(string FileName)
        {
            // Some constants
            int buffersize = 260;

            List<string> generatedFiles = new List<string>();

            // All three buffers get capacity 260, and that same 260 is passed as each length
            // argument.
            StringBuilder outKFile = new StringBuilder(buffersize);
            StringBuilder outFLXFile = new StringBuilder(buffersize);
            StringBuilder outFL3File = new StringBuilder(buffersize);
            int fileCount = GenerateKeywordFiles(FileName, outKFile, buffersize, outFLXFile, buffersize, outFL3File, buffersize);

            
            // The count picks results in a fixed order: 1 gives the first path, 2 the first two, 3
            // or more all three; 0 or a negative count gives an empty list.
            if (fileCount > 0)
                generatedFiles.Add(outKFile.ToString());

            if (fileCount > 1)
                generatedFiles.Add(outFLXFile.ToString());

            if (fileCount > 2)
                generatedFiles.Add(outFL3File.ToString());

            return generatedFiles;
        }
    }
}
