/*
 * Keeps a master list of command models and three derived lists (visible, menu and toolbar), each
 * exposed through a read-only observable wrapper so bound views see changes but cannot edit them.
 * AddCommand and RemoveCommand change the master list inside a BeginUpdate scope and subscribe to
 * or detach each command's three visibility events. Any of those events triggers
 * UpdateReaderCollections, which empties the derived lists and refills them in master-list order.
 * It then trims NoCommand separators from the ends of each list and collapses adjacent ones.
 * ClearCommands and Dispose empty every list and can dispose the commands too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
    /// <summary>
    /// Partially concurrent-safe collection of commands
    /// </summary>
    public class CommandCollection : IDisposable
    {
        /// <summary>
        /// Master list in insertion order; the three lists below are derived from it and rebuilt
        /// whenever a command's visibility changes.
        /// </summary>
        private ObservableCollection<CommandModel> _Commands;
        /// <summary>
        /// Holds visible commands only. The menu and toolbar lists are subsets of it, since both
        /// also require IsVisible.
        /// </summary>
        private ObservableCollection<CommandModel> _VisibleCommands;
        private ObservableCollection<CommandModel> _MenuCommands;
        private ObservableCollection<CommandModel> _ToolBarCommands;

        /// <summary>
        /// Wrappers over the lists above, created once in the constructor. They reflect later
        /// changes to the underlying lists and forward their change notifications, so the public
        /// properties can keep returning the same instances.
        /// </summary>
        private ReadOnlyObservableCollection<CommandModel> _ReadOnlyCommands;
        private ReadOnlyObservableCollection<CommandModel> _ReadOnlyVisibleCommands;
        private ReadOnlyObservableCollection<CommandModel> _ReadOnlyMenuCommands;
        private ReadOnlyObservableCollection<CommandModel> _ReadOnlyToolBarCommands;

        private AccessMonitor _Monitor;

        /// <summary>
        /// Create new empty collection of commands
        /// </summary>
        public CommandCollection()
        {
            _Monitor = new AccessMonitor(true);

            _Commands = new ObservableCollection<CommandModel>();
            _VisibleCommands = new ObservableCollection<CommandModel>();
            _MenuCommands = new ObservableCollection<CommandModel>();
            _ToolBarCommands = new ObservableCollection<CommandModel>();

            _ReadOnlyCommands = new ReadOnlyObservableCollection<CommandModel>(_Commands);
            _ReadOnlyVisibleCommands = new ReadOnlyObservableCollection<CommandModel>(_VisibleCommands);
            _ReadOnlyMenuCommands = new ReadOnlyObservableCollection<CommandModel>(_MenuCommands);
            _ReadOnlyToolBarCommands = new ReadOnlyObservableCollection<CommandModel>(_ToolBarCommands);
        }

        /// <summary>
        /// All commands
        /// </summary>
        public ReadOnlyObservableCollection<CommandModel> Commands { get { return _ReadOnlyCommands; } }
        /// <summary>
        /// All visible commands
        /// </summary>
        public ReadOnlyObservableCollection<CommandModel> VisibleCommands { get { return _ReadOnlyVisibleCommands; } }
        /// <summary>
        /// All visible commands valid for display in Menu
        /// </summary>
        public ReadOnlyObservableCollection<CommandModel> MenuCommands { get { return _ReadOnlyMenuCommands; } }
        /// <summary>
        /// All visible commands valid for display in Tool Bar
        /// </summary>
        public ReadOnlyObservableCollection<CommandModel> ToolBarCommands { get { return _ReadOnlyToolBarCommands; } }

        #region Events
        /// <summary>
        /// Each of the three handlers does a full rebuild whichever flag changed, so a change to
        /// IsVisibleInMenu also rebuilds and recleans the visible and toolbar lists.
        /// </summary>
        private void _CommandVisibilityChanged(object sender, EventArgs e)
        {
            UpdateReaderCollections();
        }
        private void _CommandMenuVisibilityChanged(object sender, EventArgs e)
        {
            UpdateReaderCollections();
        }
        private void _CommandToolBarVisibilityChanged(object sender, EventArgs e)
        {
            UpdateReaderCollections();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Begin access. While not finished you can not read data from this object.
        /// </summary>
        public IDisposable BeginUpdate()
        {
            // Passes UpdateReaderCollections to the monitor along with the access scope; the
            // returned IDisposable ends that scope when disposed.
            return _Monitor.StartAccess(UpdateReaderCollections);
        }
        /// <summary>
        /// Safe finish access. This is called by default when disposing <see cref="IDisposable"/> returned <see cref="BeginUpdate"/>.
        /// You can call this manually if you did not capture IDisposable.
        /// </summary>
        public void FinishUpdate()
        {
            _Monitor.FinishAccess();
        }

        /// <summary>
        /// Add command to the collection. This raise exception if you try to add already added command.
        /// </summary>
        public void AddCommand(params CommandModel[] commands)
        {
            // Null or empty input is a no-op, and no update scope is opened.
            if (commands == null || commands.Length == 0 || _Commands == null)
            {
                return;
            }
            using (BeginUpdate())
            {
                foreach (CommandModel command in commands)
                {
                    // Disposed commands are passed over without error.
                    if (!command.IsDisposed)
                    {
                        _Commands.Add(command);

                        // Incremental placement: the command is appended to each derived list it
                        // qualifies for, after any entries already there. A separator is dropped
                        // here if that list already ends with one.
                        _UpdateCommandVisibility(command);
                        _UpdateCommandMenuVisibility(command);
                        _UpdateCommandToolBarVisibility(command);

                        // Handlers are attached after the initial placement, so only later
                        // visibility changes trigger a full rebuild.
                        command.IsVisibleChanged += _CommandVisibilityChanged;
                        command.IsVisibleInMenuChanged += _CommandMenuVisibilityChanged;
                        command.IsVisibleInToolBarChanged += _CommandToolBarVisibilityChanged;
                    }
                }
            }
        }
        /// <summary>
        /// Remove command from collection. This raise exception if you try to remove non-added command.
        /// </summary>
        public void RemoveCommand(params CommandModel[] commands)
        {
            if (commands == null || commands.Length == 0 || _Commands == null)
            {
                return;
            }
            using (BeginUpdate())
            {
                foreach (CommandModel command in commands)
                {
                    // Commands not in the master list are passed over. For the rest, handlers are
                    // detached so this collection stops reacting to the command once it is
                    // removed.
                    if (_Commands.Contains(command))
                    {
                        command.IsVisibleChanged -= _CommandVisibilityChanged;
                        command.IsVisibleInMenuChanged -= _CommandMenuVisibilityChanged;
                        command.IsVisibleInToolBarChanged -= _CommandToolBarVisibilityChanged;
                        _Commands.Remove(command);
                        // Remove returns false when the command is absent, so these calls work
                        // whether or not the command was visible, in the menu or in the toolbar.
                        _VisibleCommands.Remove(command);
                        _MenuCommands.Remove(command);
                        _ToolBarCommands.Remove(command);
                    }
                }
            }
        }
        /// <summary>
        /// Clear collection of commands
        /// </summary>
        /// <param name="disposeCommands">Indicate to call Dispose on each command. Default is true.</param>
        public void ClearCommands(bool disposeCommands = true)
        {
            // Each loop takes the first element and removes it, repeating until FirstOrDefault
            // yields null, that is, until the list is empty.
            if (_Commands != null)
            {
                CommandModel command = _Commands.FirstOrDefault();
                while (command != null)
                {
                    // Handlers are detached only in this master-list loop; the derived lists hold
                    // the same command objects.
                    command.IsVisibleChanged -= _CommandVisibilityChanged;
                    command.IsVisibleInMenuChanged -= _CommandMenuVisibilityChanged;
                    command.IsVisibleInToolBarChanged -= _CommandToolBarVisibilityChanged;
                    _Commands.Remove(command);
                    if (disposeCommands)
                    {
                        command.Dispose();
                    }
                    command = _Commands.FirstOrDefault();
                }
            }
            // The derived lists are emptied here directly, outside any BeginUpdate scope, and no
            // rebuild follows.
            if (_VisibleCommands != null)
            {
                CommandModel command = _VisibleCommands.FirstOrDefault();
                while (command != null)
                {
                    _VisibleCommands.Remove(command);
                    if (disposeCommands)
                    {
                        command.Dispose();
                    }
                    command = _VisibleCommands.FirstOrDefault();
                }
            }
            if (_MenuCommands != null)
            {
                CommandModel command = _MenuCommands.FirstOrDefault();
                while (command != null)
                {
                    _MenuCommands.Remove(command);
                    if (disposeCommands)
                    {
                        command.Dispose();
                    }
                    command = _MenuCommands.FirstOrDefault();
                }
            }
            if (_ToolBarCommands != null)
            {
                CommandModel command = _ToolBarCommands.FirstOrDefault();
                while (command != null)
                {
                    _ToolBarCommands.Remove(command);
                    if (disposeCommands)
                    {
                        command.Dispose();
                    }
                    command = _ToolBarCommands.FirstOrDefault();
                }
            }
        }
        /// <summary>
        /// Calls Dispose for each added command
        /// </summary>
        public void Dispose()
        {
            // Uses the default disposeCommands of true, so disposing the collection also disposes
            // its commands.
            ClearCommands();
        }
        #endregion

        #region Private Methods
        private void _UpdateCommandVisibility(CommandModel command)
        {
            // Adds only visible commands that are not already present. A NoCommand is skipped when
            // the list already ends with one; for example, [Open, NoCommand] stays unchanged when
            // another NoCommand arrives.
            if (command.IsVisible && !_VisibleCommands.Contains(command))
            {
                if (command is NoCommand && _VisibleCommands.Count > 0 && _VisibleCommands[_VisibleCommands.Count - 1] is NoCommand)
                {
                    return;
                }
                _VisibleCommands.Add(command);
            }
        }
        private void _UpdateCommandMenuVisibility(CommandModel command)
        {
            // Menu membership needs both IsVisible and IsVisibleInMenu, which keeps this list a
            // subset of the visible one.
            if (command.IsVisible && command.IsVisibleInMenu && !_MenuCommands.Contains(command))
            {
                if (command is NoCommand && _MenuCommands.Count > 0 && _MenuCommands[_MenuCommands.Count - 1] is NoCommand)
                {
                    return;
                }
                _MenuCommands.Add(command);
            }
        }
        private void _UpdateCommandToolBarVisibility(CommandModel command)
        {
            // Toolbar membership likewise needs IsVisible as well as IsVisibleInToolBar.
            if (command.IsVisible && command.IsVisibleInToolBar && !_ToolBarCommands.Contains(command))
            {
                if (command is NoCommand && _ToolBarCommands.Count > 0 && _ToolBarCommands[_ToolBarCommands.Count - 1] is NoCommand)
                {
                    return;
                }
                _ToolBarCommands.Add(command);
            }
        }

        private void UpdateReaderCollections()
        {
            // Clears each list by removing index 0 once per original item. The count is captured
            // when the loop starts, so each list ends up empty.
            for (int i = _VisibleCommands.Count; i > 0; i--)
            {
                _VisibleCommands.RemoveAt(0);
            }
            for (int i = _MenuCommands.Count; i > 0; i--)
            {
                _MenuCommands.RemoveAt(0);
            }
            for (int i = _ToolBarCommands.Count; i > 0; i--)
            {
                _ToolBarCommands.RemoveAt(0);
            }
            // Refills in master-list order, so a rebuild can reorder entries that AddCommand
            // appended. Hidden commands are left out of all three lists.
            foreach (CommandModel command in _Commands.Where(cmd => cmd.IsVisible))
            {
                _VisibleCommands.Add(command);
                if (command.IsVisibleInMenu)
                {
                    _MenuCommands.Add(command);
                }
                if (command.IsVisibleInToolBar)
                {
                    _ToolBarCommands.Add(command);
                }
            }
            // Separator cleanup runs on each list on its own, since hiding a command can leave
            // separators adjacent in one list but not in another.
            _CleanupCommandCollection(_VisibleCommands);
            _CleanupCommandCollection(_MenuCommands);
            _CleanupCommandCollection(_ToolBarCommands);
        }
        /// <summary>
        /// Removes trailing separators, then leading ones, then collapses runs. Example: [Sep, A,
        /// Sep, Sep, B, Sep] becomes [Sep, A, Sep, Sep, B], then [A, Sep, Sep, B]. The backward
        /// scan at i=2 sees two Seps and removes index 2, giving [A, Sep, B].
        /// </summary>
        private void _CleanupCommandCollection(IList<CommandModel> collection)
        {
            while (collection.Count > 0 && collection.Last() is NoCommand)
            {
                collection.Remove(collection.Last());
            }
            while (collection.Count > 0 && collection.First() is NoCommand)
            {
                collection.Remove(collection.First());
            }
            if (collection.Count > 1)
            {
                // Scanning from the end keeps RemoveAt safe, because removing index i does not
                // shift the earlier items still to be checked. The i > 0 test keeps collection[i -
                // 1] in range.
                for (int i = collection.Count - 1; i >= 0; i--)
                {
                    if (i > 0 && collection[i] is NoCommand && collection[i - 1] is NoCommand)
                    {
                        collection.RemoveAt(i);
                    }
                }
            }
        }
        #endregion
    }
}
