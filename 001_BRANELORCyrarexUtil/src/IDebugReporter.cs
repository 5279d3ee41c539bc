namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Something that can report debug information
  /// </summary>
  public interface IDebugReporter
  {
    /// <summary>
    /// Write a message with record. 
    /// </summary>
    /// <param name="message">Standard string.Format acceptable message that can print time and info about the event</param>
    /// <param name="values">Values passed in bound to the {0..} parameters of the message</param>
    void DebugReport(string message, params object[] values);
  }
}
