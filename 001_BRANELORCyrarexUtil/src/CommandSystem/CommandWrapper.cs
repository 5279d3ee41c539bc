/*
 * Wraps an existing routed command with an optional icon and display name, but its own binding
 * never enables the command and leaves the query unhandled, so routing can continue to other
 * bindings.
 */
using System.Windows;
using System.Windows.Input;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
  /// <summary>
  /// Wrapper command
  /// </summary>
  public class CommandWrapper : CommandModel
  {
    public CommandWrapper(RoutedUICommand command) : base(command) { }

    public CommandWrapper(RoutedUICommand command, string icon) : base(command)
    {
      IconSource = icon;
    }

    public CommandWrapper(RoutedUICommand command, string name, string icon) : base(command)
    {
      IconSource = icon;
      // Replaces the name the base constructor took from the command, which recomputes the
      // accelerator and shortcut texts.
      Name = name;
    }

    protected override void OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
      e.Handled = false;
    }

    protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
    {
    }
  }
}
