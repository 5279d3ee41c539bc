namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Data shared by the pages of a WizardDialog. Each page writes its entries here in
    /// SaveEntries and tells the dialog which page comes next.
    /// </summary>
    public class WizardData
    {
        public WizardData()
        {
            NextPageIndex = -1;
        }

        /// <summary>
        /// Index of the page that Next leads to; -1 when the current page is the last one.
        /// </summary>
        public int NextPageIndex { get; set; }
    }
}
