using System.Windows.Forms;

namespace BRANELOR.Cyrarex.Util
{
    public static class DirectoryPicker
    {
        /// <summary>
        /// DirectoryName seeds the dialog and is overwritten only when the user confirms. On cancel
        /// it is left unchanged.
        /// </summary>
        public static bool PickDirectory(ref string DirectoryName)
        {
            using (FolderBrowserDialog fdlg = new FolderBrowserDialog())  // file dialog object
            {
                fdlg.SelectedPath = DirectoryName;

                if (fdlg.ShowDialog() == DialogResult.OK)
                {
                    DirectoryName = fdlg.SelectedPath;      // return the selected fully qualified file name
                    return true;
                }

                //else user decided to cancel
                return false;
            }
        }
    }
}
