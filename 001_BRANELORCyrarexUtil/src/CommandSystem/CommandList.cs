using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
    /// <summary>
    /// List of commands grouped together.
    /// </summary>
    public class CommandList : CommandModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandList"/>.
        /// </summary>
        /// <param name="subCommands">The sub commands.</param>
        public CommandList(params CommandModel[] subCommands)
        {
            // Only the first sub-command marked as default is used. With no default, Name and
            // IconSource stay unset.
            CommandModel defaultCommand = subCommands.FirstOrDefault(cmd => cmd.IsDefaultCommand);
            if (defaultCommand != null)
            {
                // Name and IconSource are bound one-way to the default command, so later changes
                // to its name or icon show on this list too.
                Binding binding = new Binding()
                {
                    Source = defaultCommand,
                    Path = new PropertyPath(CommandModel.NameProperty)
                };
                BindingOperations.SetBinding(this, CommandModel.NameProperty, binding);
                binding = new Binding()
                {
                    Source = defaultCommand,
                    Path = new PropertyPath(CommandModel.IconSourceProperty)
                };
                BindingOperations.SetBinding(this, CommandModel.IconSourceProperty, binding);
            }
            // All sub-commands are added inside one update scope.
            using (BeginSubcommandsUpdate())
            {
                foreach (CommandModel subCommand in subCommands)
                {
                    // Sub-commands are added after the bindings are set, so the default command is
                    // also a member of the list.
                    AddSubCommand(subCommand);
                }
            }
        }

        /// <summary>
        /// Creates new command list with its sub-commands
        /// </summary>
        public CommandList(string name, IEnumerable<CommandModel> subCommands)
        {
            // Name is set before any sub-command is added, and no default-command binding is made
            // in this overload.
            Name = name;
            using (BeginSubcommandsUpdate())
            {
                foreach (CommandModel subCommand in subCommands)
                {
                    AddSubCommand(subCommand);
                }
            }
        }
        /// <summary>
        /// Creates new command list with its sub-commands
        /// </summary>
        public CommandList(string name, char accelerator, IEnumerable<CommandModel> subCommands)
            :this(name, subCommands)
        {
            // The chained constructor has already added all sub-commands before the accelerator is
            // set.
            AcceleratorKey = accelerator;
        }
        /// <summary>
        /// Creates new command list with its sub-commands
        /// </summary>
        public CommandList(string name, string icon, IEnumerable<CommandModel> subCommands)
            :this(name, subCommands)
        {
            // An icon set here is fixed and does not follow any sub-command.
            IconSource = icon;
        }
        /// <summary>
        /// Creates new command list with its sub-commands
        /// </summary>
        public CommandList(string name, char accelerator, string icon, IEnumerable<CommandModel> subCommands)
            : this(name, accelerator, subCommands)
        {
            // The name, accelerator and sub-commands come from the chained constructors, and the
            // icon is set last.
            IconSource = icon;
        }
        /// <summary>
        /// Creates new command list with its sub-commands
        /// </summary>
        public CommandList(string name, params CommandModel[] subCommands)
        {
            Name = name;
            // A single argument that is itself a collection of commands is unpacked into its
            // items. This lets a CommandList, or any enumerable command, be passed alone as the
            // source of sub-commands.
            if (subCommands.Length == 1 && subCommands[0] is IEnumerable)
            {
                // Cast throws if any item in that sequence is not a CommandModel.
                subCommands = (subCommands[0] as IEnumerable).Cast<CommandModel>().ToArray();
            }
            using (BeginSubcommandsUpdate())
            {
                foreach (CommandModel subCommand in subCommands)
                {
                    AddSubCommand(subCommand);
                }
            }
        }
        /// <summary>
        /// Creates new command list with its sub-commands
        /// </summary>
        public CommandList(string name, char accelerator, params CommandModel[] subCommands)
            : this(name, subCommands)
        {
            // The accelerator is set after the sub-commands have been added.
            AcceleratorKey = accelerator;
        }
        /// <summary>
        /// Creates new command list with its sub-commands
        /// </summary>
        public CommandList(string name, string icon, params CommandModel[] subCommands)
            : this(name, subCommands)
        {
            IconSource = icon;
        }
        /// <summary>
        /// Creates new command list with its sub-commands
        /// </summary>
        public CommandList(string name, char accelerator, string icon, params CommandModel[] subCommands)
            : this(name, accelerator, subCommands)
        {
            // The icon is set after the name, accelerator and sub-commands.
            IconSource = icon;
        }

        /// <summary>
        /// A grouping command can always execute, so its menu entry stays enabled even when no
        /// sub-command can run. Marking the event handled stops it from routing further.
        /// </summary>
        protected override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e) 
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        /// <summary>
        /// Executing the group does nothing. Only its sub-commands carry actions.
        /// </summary>
        protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e) { }
    }
}
