namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// The name TextImportWizard uses for the wizard's data; the pages see the same object as
    /// TextImportWizardData.
    /// </summary>
    public class TextImportVm : TextImportWizardData
    {
    }
}
