using System;

namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Enum specifying which wizard page is being hit
  /// </summary>
  public enum WizardDirection
  {
    /// <summary>
    /// User is moving forward in the wizard from current page to the next page
    /// </summary>
    forward,
    /// <summary>
    /// User is moving backward in the wizard from the current page to the previous page
    /// </summary>
    backwards
  }
}
