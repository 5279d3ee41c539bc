/*
 * A command model that can never run: CanExecute is always false and marked handled, and executing
 * it throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
	public sealed class NoCommand : CommandModel
	{
		public NoCommand() {
		}

		protected override void OnCanExecute(Object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
			e.Handled = true;
		}

		protected override void OnExecuted(Object sender, ExecutedRoutedEventArgs e) {
			throw new NotSupportedException();
		}
	}
}
