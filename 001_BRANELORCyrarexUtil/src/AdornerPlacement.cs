namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Relative placement of Left and/or Top docked adornments relative to an element
  /// </summary>
  public enum AdornerPlacement
  {
    /// <summary>
    /// The adornment crosses the border of the element. For example, top or bottom half of the adornment is outside
    /// and the other half is inside
    /// </summary>
    Across,
    /// <summary>
    /// The adornment is inside the borders of the element
    /// </summary>
    Inside,
    /// <summary>
    /// The adornment is outside the borders of the element
    /// </summary>
    Outside
  }
}
