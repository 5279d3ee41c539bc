using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BRANELOR.Cyrarex.Util;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    class DirectoryProcessor
    {
        internal static void ProcessV7Directory(string V7Dir, string V8Dir, Importer Importer)
        {
            List<List<FileType>> fileGroups = GetFilesToProcess(V7Dir);

            foreach (List<FileType> files in fileGroups)
            {
                if (Importer.CancelRequested)
                {
                    return;
                }

                // The definitive file is always at index 0 because GetFilesGroup adds it first.
                if (files.Count >= 1)
                {
                    FileType defFile = files[0];
                    LogManager.AddFormat("Processing Group {0} for module {1}", true, defFile.FileHelper.StubName, defFile.Module);

                    // Find a the appropriate Key file handler for the definitive file
                    KeywordFile vFile = BRANELOR.Cyrarex.ProjectImporter.Relationships.GuiKeywordRelationships.GetAppropriateKeywordFile(defFile, Importer); 

                    // A group that fails to read is reported and skipped; the loop goes on with
                    // the rest, and cancellation is checked only between groups.
                    if (!vFile.ReadAndProcess(files))
                    {
                        MessageManager.Add(MessageLevel.Error, string.Format("There was an error handling the file {0}\\{1} and it could not be automatically imported into Version 8 format.",
                            V7Dir, defFile.FileHelper.FileName));
                    }
                    else
                    {
                        string outputDefKeywordFilePath = MakeOutputFilePath(V8Dir, defFile.FileHelper.StubName, defFile.FileHelper.Extension);
                        WriteKeywordFile(vFile, outputDefKeywordFilePath);
                    }
                }
            }
        }

        private static void WriteKeywordFile(KeywordFile vFile, string outputDefKeywordFilePath)
        {
            LogManager.AddFormat("Writing file {0}", true, outputDefKeywordFilePath);
            // The writer is not in a using block, so an exception in Write leaves the
            // file handle open until it is collected.
            StreamWriter StreamW = new StreamWriter(outputDefKeywordFilePath);
            // Duplicates are removed and the sections put in V8 order just before writing, so
            // the file on disk never holds duplicates.
            vFile.RemoveDuplicateKeywords();
            vFile.SortSectionsV8Order();
            vFile.Write(StreamW);
            StreamW.Close();
            StreamW.Dispose();
        }

        /* In V8, for the FLX to be in the project explorer tree, the FLX must be kFX. Note that the file compares to FLX extension 
         * in other places. 
         * 
         * Updates to V8 are handling the file so that the file is named -kfx.key 
         * Note: V7 was NODKEY while differently in V8 */
        public static string MakeOutputFilePath(string Dir, string Stub, string Extension)
        {
            StringBuilder outputFilePath = new StringBuilder();
            string outputExt;
            string delimiter = ".";

            outputExt = BRANELOR.Cyrarex.ProjectImporter.Relationships.GuiKeywordRelationships.GetDefinitiveExtension(Extension);

            if (outputExt == null)
            {
                outputExt = Extension.ToLower();
            }
            if (Dir.EndsWith("\\"))
            {
                outputFilePath.Append(Dir);
            }
            else
            {
                outputFilePath.AppendFormat("{0}\\", Dir);
            }

            outputFilePath.Append(Stub);

            // The delimiter is '.' when the extension contains key and '-' otherwise.
            if (!outputExt.ToLower().Contains("fl3"))
            {
                if (!outputExt.ToLower().Contains("key"))
                {
                    delimiter = "-";
                }

                // Only the input Extension is tested for a leading dot, but the mapped outputExt
                // is the one trimmed, so both are expected to share the same form.
                if (Extension.StartsWith("."))
                {
                    outputFilePath.Append(delimiter + outputExt.Substring(1));
                }
                else
                {
                    outputFilePath.AppendFormat("{0}{1}", delimiter, outputExt);
                }
            }

            if(!outputExt.ToLower().Contains("key"))
            {
                outputFilePath.Append(".key");
            }

            outputFilePath.Append("x");

            return outputFilePath.ToString();
        }

        /// <summary>
        /// Get all relevant project files from a version 7 project directory
        /// </summary>
        /// <returns></returns>
        private static List<List<FileType>> GetFilesToProcess(string V7Dir)
        {
            string[] AllFiles = Directory.GetFiles(V7Dir);

            return GenerateFileGroups(AllFiles);
        }


        /// <summary>
        /// Take a list of file names and identify groups that belong together.
        /// 
        /// Rules:
        ///     A group must include one .keg, .keh or .kei if that one exists
        ///     A group must include one .gui, .gah or .gat if that one exists
        ///     A group must include possibly two .fx* files if they exist
        ///     That means a group may have only one .fx*, but may have one .keg, one .keh one .keh and one .fx1 unorthodox as it may be, but it has 3 fx files
        ///     A group may have only a single gui file and a single definitive key file i.e. if there are two gui files, it has 2 groups, if there are two .keg files it has 2 groups, etc.
        ///     Also the gui and definitive key files may not be present at all, e.g. .keh, .kei and/or .key only, or .gah, .gat, .gui only
        /// </summary>
        /// <param name="Files"></param>
        /// <returns></returns>
        private static List<List<FileType>> GenerateFileGroups(IEnumerable<string> Files)
        {
            List<FileHelper> unprocessedFiles = new List<FileHelper>();
            List<FileType> guiFileTypes = new List<FileType>();
            List<FileType> kfxFileTypes = new List<FileType>();
            FileType ft;

            foreach (string file in Files)
            {
                unprocessedFiles.Add(new FileHelper(file));

                ft = BRANELOR.Cyrarex.ProjectImporter.Relationships.GuiKeywordRelationships.GetFileType(file);
                if (ft != null)
                {
                    if (ft.GuiFile)
                    {
                        guiFileTypes.Add(ft);
                    }
                    else
                    {
                        kfxFileTypes.Add(ft);
                    }
                }
            }

            // Handle gui, gah and gat files.
            // 1. Check if a corresponding .key, .keg, .keh or .kei file (as appropriate) exists and is newer. 
            // 2. If not, generate the corresponding file and add it to the list of .key, .keg, .keh or .kei files
            // 3. Add all generated files to the list of unprocessed files.

            foreach (FileType guiFile in guiFileTypes)
            {
                string correspondingKey = BRANELOR.Cyrarex.ProjectImporter.Relationships.GuiKeywordRelationships.GetDefKeyFileName(guiFile);
                // If this is null, then don't proceed as there is no definitive keyword file for this module
                if (correspondingKey != null) 
                {
                    // Paths are compared case-insensitively, following Windows path rules.
                    FileType keyFileType = kfxFileTypes.Find(p => p.FileHelper.FullPath.Equals(correspondingKey, System.StringComparison.OrdinalIgnoreCase));
                    // The keyword file is regenerated when it is missing or older than the GUI
                    // file; when the times are equal the existing keyword file is kept.
                    if ((keyFileType == null) || (keyFileType.FileHelper.ModificationTime < guiFile.FileHelper.ModificationTime))
                    {
                        // If the key file doesn't exist or is older than the GUI file then create it from the GUI file.
                        LogManager.Add("Generating keyword files from GUI File " + guiFile.FileHelper.FullPath);
                        List<string> generatedFiles = GUIFileGenerator.GenerateKeywordFiles(guiFile.FileHelper.FullPath);
                        // A definitive entry is added only when none was found, so each keyword
                        // path appears once among the group roots.
                        if (keyFileType == null)
                        {
                            // Add the the list of key files
                            FileType newKeyFile = new FileType();
                            newKeyFile.FileHelper = new FileHelper(correspondingKey);
                            newKeyFile.GuiFile = false;
                            newKeyFile.IsDefinitive = true;
                            newKeyFile.Module = guiFile.Module;
                            kfxFileTypes.Add(newKeyFile);
                        }

                        // Add each of the new keywords to the list of unprocessed files
                        foreach (string generatedFile in generatedFiles)
                        {
                            // Generated files already in the directory listing are not added
                            // twice, because groups later take the first match by stub and
                            // extension.
                            FileHelper gfHelp = unprocessedFiles.FirstOrDefault(p => p.FullPath.Equals(generatedFile, System.StringComparison.OrdinalIgnoreCase));
                            if (gfHelp == null)
                            {
                                unprocessedFiles.Add(new FileHelper(generatedFile));
                            }
                        }
                    }
                }
            }

            // For all the key files identified (including new ones), create the list of related files
            List<List<FileType>> fileGroups = new List<List<FileType>>();
            // One group per definitive keyword file; GUI files never start a group, and other
            // files join one only through their shared stub.
            foreach (FileType defFile in kfxFileTypes)
            {
                List<FileType> fileGroup = GetFilesGroup(defFile, unprocessedFiles);
                fileGroups.Add(fileGroup);
            }

            return fileGroups;
        }


        /// Build a list of neighbours (identified by filename stub) for a defintitive keword file.
        private static List<FileType> GetFilesGroup(FileType defKeywordFile, IEnumerable<FileHelper> files)
        {
            string mainStub = defKeywordFile.FileHelper.StubName;
            
            List<FileType> filesGroup = new List<FileType>();

            filesGroup.Add(defKeywordFile);
            
            List<string> extensions = BRANELOR.Cyrarex.ProjectImporter.Relationships.GuiKeywordRelationships.GetAssociatedKeyExtensions(defKeywordFile.Module);

            FileHelper file;
            FileType ft;

            foreach (string extension in extensions)
            {
                // Fndf the corresponding file with the same stub and the extension
                file = files.FirstOrDefault(p => p.StubEquals(mainStub) && p.ExtensionEquals(extension));
                if (file != null)
                {
                    // Add it to the file group
                    ft = new FileType();
                    ft.FileHelper = file;
                    ft.GuiFile = false;
                    ft.IsDefinitive = false;
                    ft.Module = defKeywordFile.Module;
                    filesGroup.Add(ft);
                }
            }

            return filesGroup;
        }
    }
}
