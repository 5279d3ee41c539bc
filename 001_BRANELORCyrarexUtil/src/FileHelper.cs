using System;
using System.IO;

namespace BRANELOR.Cyrarex.Util
{
    public class FileHelper : FSHelper
    {
        /// <summary>
        /// The path is made absolute; the file need not exist yet.
        /// </summary>
        public FileHelper(string FileArg)
        {
            base.FullPath = Path.GetFullPath(FileArg);
            base.IsDirectory = false;

            Update();
        }

        /// <summary>
        /// The file name without its folder and without its extension
        /// </summary>
        public string StubName
        {
            get { return Path.GetFileNameWithoutExtension(FullPath); }
        }

        /// <summary>
        /// The file name with its extension, without its folder
        /// </summary>
        public string FileName
        {
            get { return Path.GetFileName(FullPath); }
        }

        /// <summary>
        /// The extension with its leading dot, or an empty string
        /// </summary>
        public string Extension
        {
            get { return Path.GetExtension(FullPath); }
        }

        /// <summary>
        /// The folder that holds the file
        /// </summary>
        public string Directory
        {
            get { return Path.GetDirectoryName(FullPath); }
        }

        public override void Update()
        {
            Exists = File.Exists(FullPath);

            if (Exists)
            {
                CreationTime = File.GetCreationTime(FullPath);
                ModificationTime = File.GetLastWriteTime(FullPath);
            }
            else
            {
                CreationTime = DateTime.Now;
                ModificationTime = DateTime.Now;
            }
        }

        /// <summary>
        /// True when the extension, dot included (".KEY"), is the given one; case is ignored.
        /// </summary>
        public bool ExtensionEquals(string OtherExtension)
        {
            return OtherExtension != null && string.Equals(Extension, OtherExtension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the file name without extension is the given one; case is ignored.
        /// </summary>
        public bool StubEquals(string OtherStub)
        {
            return string.Equals(StubName, OtherStub, StringComparison.OrdinalIgnoreCase);
        }
    }
}
