/*
 * Binds the command models set on an element to that element's CommandBindings. The Command and
 * Commands attached properties each flatten their model tree into a list and add one
 * CommandBinding per non-null model. They also listen weakly to every observable collection in the
 * tree, so later adds, removes and resets change the bindings to match. One private
 * CreateCommandBinding instance per element is the listener and holds the element. It is stored in
 * a hidden attached property, shared by both public properties, and torn down only once both are
 * null. Every change ends by asking the CommandManager to re-query CanExecute.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
	public class CreateCommandBinding : IWeakEventListener
	{
		/// <summary>
		/// The element whose CommandBindings this listener edits. ClearFrameworkElement sets it to
		/// null, after which the RemoveDynamicCommands and AddDynamicCommands calls in
		/// OnCollectionChanged do nothing, since both check for a null element.
		/// </summary>
		private FrameworkElement d;

		/// <summary>
		/// Private, so instances come only from the two change callbacks, which create one per
		/// element on first use.
		/// </summary>
		private CreateCommandBinding(FrameworkElement d) {
			this.d = d;
		}

		public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(CommandModel), typeof(CreateCommandBinding), new PropertyMetadata(new PropertyChangedCallback(OnCommandPropertyChanged)));
		public static readonly DependencyProperty CommandsProperty = DependencyProperty.RegisterAttached("Commands", typeof(IEnumerable<CommandModel>), typeof(CreateCommandBinding), new PropertyMetadata(new PropertyChangedCallback(OnCommandsPropertyChanged)));

		private static DependencyProperty CommandBindingProperty = DependencyProperty.RegisterAttached("CommandBinding", typeof(CreateCommandBinding), typeof(CreateCommandBinding)); // This isn't registered with a PropertyChanged callback because the whole point is to create this property once and then hold onto the object for future binding updates.

		public static CommandModel GetCommand(DependencyObject obj) { return (CommandModel)obj.GetValue(CommandProperty); }
		public static void SetCommand(DependencyObject obj, CommandModel value) { obj.SetValue(CommandProperty, value); }
		private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FrameworkElement el = d as FrameworkElement;
			if (el != null) {
				// ReadLocalValue returns UnsetValue when nothing is set on this element, and the
				// "as" cast turns that into null, so a listener is created only when none exists
				// yet.
				CreateCommandBinding ccb = el.ReadLocalValue(CommandBindingProperty) as CreateCommandBinding;

				// GetCommand already returns the new value, so the old tree's subscriptions are
				// cleared from e.OldValue and only the new tree is subscribed.
				if (e.OldValue != null && ccb != null) {
					ccb.ClearSubscriptions(((CommandModel)e.OldValue).SubCommands);
				}

				if (e.NewValue != null) {
					if (ccb == null) {
						ccb = new CreateCommandBinding(el);
						el.SetValue(CommandBindingProperty, ccb);
					}
					// Only the model's SubCommands collection is subscribed, since a single
					// CommandModel is not itself a collection that can change.
					ccb.AddSubscriptions(((CommandModel)e.NewValue).SubCommands);
				}
				else if (ccb != null && GetCommands(el) == null) {
					// The listener is shared with the Commands property, so it is torn down only
					// when Commands is also null.
					ccb.ClearFrameworkElement();
					el.SetValue(CommandBindingProperty, DependencyProperty.UnsetValue);
				}

				// Old bindings are removed before new ones are added, because removal matches by
				// Command. Adding first would let a new model with the same Command lose its fresh
				// binding.
				RemoveDynamicCommand(el, e.OldValue as CommandModel);
				AddDynamicCommand(el, e.NewValue as CommandModel);
				// Forces controls to re-query CanExecute so they reflect the bindings that were
				// just added or removed.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public static IEnumerable<CommandModel> GetCommands(DependencyObject obj) { return (IEnumerable<CommandModel>)(obj.GetValue(CommandsProperty)); }
		public static void SetCommands(DependencyObject obj, IEnumerable<CommandModel> value) { obj.SetValue(CommandsProperty, value); }
		private static void OnCommandsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			FrameworkElement el = d as FrameworkElement;
			if (el != null) {
				CreateCommandBinding ccb = el.ReadLocalValue(CommandBindingProperty) as CreateCommandBinding;

				if (e.OldValue != null && ccb != null) {
					// Unsubscribes the old list itself and, recursively, every SubCommands list
					// beneath it.
					ccb.ClearSubscriptions(e.OldValue as IEnumerable<CommandModel>);
				}

				if (e.NewValue != null) {
					if (ccb == null) {
						ccb = new CreateCommandBinding(el);
						el.SetValue(CommandBindingProperty, ccb);
					}
					ccb.AddSubscriptions(e.NewValue as IEnumerable<CommandModel>);
				}
				else if (ccb != null && GetCommand(el) == null) {
					ccb.ClearFrameworkElement();
					el.SetValue(CommandBindingProperty, DependencyProperty.UnsetValue);
				}

				RemoveDynamicCommands(el, e.OldValue as IEnumerable<CommandModel>);
				AddDynamicCommands(el, e.NewValue as IEnumerable<CommandModel>);
				CommandManager.InvalidateRequerySuggested();
			}
		}

		/// <summary>
		/// Runs for any subscribed collection, whether the top-level Commands list or a nested
		/// SubCommands list, and is reached through ReceiveWeakEvent. Add supplies only NewItems,
		/// Remove only OldItems, and Replace both. The old items are always handled before the new
		/// ones, for the same Command-matching reason as in the change callbacks.
		/// </summary>
		private void OnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e) {
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					// OfType skips null entries and anything that is not a CommandModel.
					IEnumerable<CommandModel> oldItems = e.OldItems != null ? e.OldItems.OfType<CommandModel>() : null;
					if (oldItems != null) {
						RemoveDynamicCommands(d, oldItems);
						ClearSubscriptions(oldItems);
					}
					
					IEnumerable<CommandModel> newItems = e.NewItems != null ? e.NewItems.OfType<CommandModel>() : null;
					if (newItems != null) {
						AddSubscriptions(newItems);
						AddDynamicCommands(d, newItems);
					}
					break;
				// A Reset carries no OldItems, so the bindings of removed items cannot be known and
				// stay behind; the items the collection still holds are bound and subscribed anew.
				case NotifyCollectionChangedAction.Reset:
					// If the sender is not an IEnumerable<CommandModel>, items is null and every
					// call below returns without doing anything. Removing before re-adding keeps
					// the surviving items from getting duplicate bindings or duplicate listeners.
					IEnumerable<CommandModel> items = sender as IEnumerable<CommandModel>;
					RemoveDynamicCommands(d, items);
					ClearSubscriptions(items);
					AddSubscriptions(items);
					AddDynamicCommands(d, items);
					break;
				case NotifyCollectionChangedAction.Move:
					// You can't move the contents of a dependency property collection. For that reason, nothing needs to be done here.
					return;
				default:
					return;
			}
		}

		/// <summary>
		/// Weak-event callback. Only collection-change notifications are handled; for any other
		/// manager it returns false.
		/// </summary>
		public bool ReceiveWeakEvent(Type managerType, Object sender, EventArgs e) {
			if (managerType == typeof(CollectionChangedEventManager)) {
				OnCollectionChanged(sender, e as NotifyCollectionChangedEventArgs);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Recursive. It subscribes the collection if it raises change notifications, then descends
		/// into each non-null item's SubCommands. Example: for a list [File{Open, Save}], the
		/// listener goes on the list and on File.SubCommands, and also on Open's and Save's
		/// SubCommands when those are observable. A null SubCommands simply returns.
		/// </summary>
		private void AddSubscriptions(IEnumerable<CommandModel> cmds) {
			if (cmds != null) {
				INotifyCollectionChanged subscribableCmds = cmds as INotifyCollectionChanged;
				if (subscribableCmds != null) {
					CollectionChangedEventManager.AddListener(subscribableCmds, this);
				}

				foreach (var cmd in cmds.Where(c => null != c)) {
					AddSubscriptions(cmd.SubCommands);
				}
			}
		}

		/// <summary>
		/// Removes the bindings and subscriptions of whatever Command and Commands values the
		/// element holds at that moment, then lets go of the element.
		/// </summary>
		private void ClearFrameworkElement() {
			if (d != null) {
				RemoveDynamicCommand(d, GetCommand(d));
				RemoveDynamicCommands(d, GetCommands(d));
				ClearSubscriptions();
				d = null;
			}
		}

		private void ClearSubscriptions() {
			try {
				CommandModel command = CreateCommandBinding.GetCommand(d);
				if (command != null) {
					ClearSubscriptions(command.SubCommands);
				}
				ClearSubscriptions(GetCommands(d));
			}
			catch { }
		}

		/// <summary>
		/// Mirror of AddSubscriptions. It removes the weak listener from this collection, then
		/// walks each non-null item's SubCommands.
		/// </summary>
		private void ClearSubscriptions(IEnumerable<CommandModel> cmds) {
			try {
				if (cmds != null) {
					INotifyCollectionChanged subscribableCmds = cmds as INotifyCollectionChanged;
					if (subscribableCmds != null) {
						CollectionChangedEventManager.RemoveListener(subscribableCmds, this);
					}

					List<CommandModel> cmdMdls = cmds.ToList();

					foreach (var cmdItem in cmdMdls) {
						if (cmdItem != null) {
							ClearSubscriptions(cmdItem.SubCommands);
						}
					}
				}
			}
			catch {}

		}

		/// <summary>
		/// Flattens a model tree. The top-level items come first, then each item's subtree is added
		/// depth first. Example: [A{B{C}}, D] gives A, D (from AddRange), then B and C (from
		/// FindSubCommands on A), and nothing more from D. The result is a List, so the callers'
		/// lambdas can enumerate it again without walking the tree a second time.
		/// </summary>
		private static IEnumerable<CommandModel> GetCommandModelList(IEnumerable<CommandModel> cmds) {
			var cmdList = new List<CommandModel>();
			if (cmds != null) {

				// allow a null element to be passed.
				cmdList.AddRange(cmds);
				foreach (CommandModel item in cmds) {
					FindSubCommands(item, cmdList);
				}
			}
			

			return cmdList;
		}

		/// <summary>
		/// Does nothing for a null root or for null or empty SubCommands. Otherwise it adds the
		/// children and then recurses into each of them.
		/// </summary>
		private static void FindSubCommands(CommandModel rootCmd, List<CommandModel> cmdList) {
			if (rootCmd != null && rootCmd.SubCommands != null && rootCmd.SubCommands.Count > 0) {
				cmdList.AddRange(rootCmd.SubCommands);

				foreach (CommandModel item in rootCmd.SubCommands) {
					FindSubCommands(item, cmdList);
				}
			}
		}

		private static void RemoveDynamicCommand(UIElement el, CommandModel cmd) {
			if ((el != null) && (cmd != null)) {
				RemoveDynamicCommands(el, new CommandModel[] { cmd });
			}
		}

		/// <summary>
		/// A binding is removed when its Command Equals the Command of any non-null model in the
		/// flattened tree. ReleaseCommandBinding is then called on the first such model in
		/// flattened order. The ToList snapshot is needed because CommandBindings is changed inside
		/// the loop.
		/// </summary>
		private static void RemoveDynamicCommands(UIElement el, IEnumerable<CommandModel> cmds) {
			if ((el != null) && (cmds != null)) {
				cmds = CreateCommandBinding.GetCommandModelList(cmds);
				List<CommandBinding> bindingsToRemove = el.CommandBindings.Cast<CommandBinding>().Where(cb => cmds.Where(c => null != c).Where(cm => Equals(cm.Command, cb.Command)).FirstOrDefault() != null).ToList();
				foreach (CommandBinding cb in bindingsToRemove) {
					el.CommandBindings.Remove(cb);
					CommandModel commandModel = cmds.Where(c => null != c).Where(cm => Equals(cm.Command, cb.Command)).FirstOrDefault();
					commandModel.ReleaseCommandBinding(el, cb);
				}
			}
		}

		private static void AddDynamicCommand(UIElement el, CommandModel cmd) {
			if ((el != null) && (cmd != null)) {
				AddDynamicCommands(el, new CommandModel[] { cmd });
			}
		}

		/// <summary>
		/// Adds one binding per non-null model in the flattened tree, using each model's own
		/// GetCommandBinding. There is no duplicate check here, so callers remove the old bindings
		/// first.
		/// </summary>
		private static void AddDynamicCommands(UIElement el, IEnumerable<CommandModel> cmds) {
			if ((el != null) && (cmds != null)) {
				IEnumerable<CommandModel> cmdMdls = CreateCommandBinding.GetCommandModelList(cmds);
				foreach (CommandModel cmd in cmdMdls.Where(c => null != c)) {
					el.CommandBindings.Add(cmd.GetCommandBinding(el));
				}
			}
        }	
	}
}
