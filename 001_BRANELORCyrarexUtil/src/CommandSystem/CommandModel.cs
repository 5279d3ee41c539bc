using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.ComponentModel;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
  /// <summary>
  /// This class encapsulates a command so WPF command binding can
  /// be accomplished. It encapsulates a RoutedCommand and raises
  /// the Executed and CanExecute methods.
  /// It also adds the ability to use command for the Office7 (Ribbon) Toolbar.
  /// Used to create a ressource for an Office7 Ribbon button for example.
  /// </summary>
  /// <remarks>
  /// Conventions:
  /// 
  /// Togglebutton : Define a property IsChecked which is databounded to the togglebutton
  /// (using a static property and an instance property) and give a value to this property
  /// to initialize the checked state.
  /// </remarks>
  public abstract class CommandModel : DependencyObject, INotifyPropertyChanged, IDisposable
  {
    #region Constants

    #region Property Names

    /// <summary>
    /// Nom du property Icon.
    /// </summary>
    public const string PropIcon = "Icon";

    #endregion

    #endregion

    #region Static Members

    /// <summary>
    /// Identifies the <see cref="IconSource"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IconSourceProperty =
      DependencyProperty.Register(PropIcon, typeof(string), typeof(CommandModel), new FrameworkPropertyMetadata(OnIconSourceChanged));

    /// <summary>
    /// Identifies the <see cref="Name"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty NameProperty =
      DependencyProperty.Register("Name", typeof(string), typeof(CommandModel), new FrameworkPropertyMetadata(OnNameChanged, CoerceName));

    /// <summary>
    /// Identifies the <see cref="NameWithAccelerator"/> dependency property.
    /// </summary>
    private static readonly DependencyPropertyKey sm_NameWithAcceleratorPropertyKey
      = DependencyProperty.RegisterReadOnly("NameWithAccelerator", typeof(string), typeof(CommandModel), new FrameworkPropertyMetadata());
    /// <summary>
    /// The public identifier is taken from the key, so outside code can read NameWithAccelerator
    /// but only this class can set it through the private setter.
    /// </summary>
    public static readonly DependencyProperty NameWithAcceleratorProperty = sm_NameWithAcceleratorPropertyKey.DependencyProperty;

    /// <summary>
    /// Identifies the <see cref="NameWithShortcut"/> dependency property.
    /// </summary>
    private static readonly DependencyPropertyKey sm_NameWithShortcutPropertyKey
      = DependencyProperty.RegisterReadOnly("NameWithShortcut", typeof(string), typeof(CommandModel), new FrameworkPropertyMetadata());
    /// <summary>
    /// Read-only like NameWithAccelerator; it is only recomputed from Name and the command's key
    /// gestures in UpdateNameWithShortcut.
    /// </summary>
    public static readonly DependencyProperty NameWithShortcutProperty = sm_NameWithShortcutPropertyKey.DependencyProperty;

    /// <summary>
    /// Identifies the <see cref="IsVisible"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsVisibleProperty =
      DependencyProperty.Register("IsVisible", typeof(bool), typeof(CommandModel), new FrameworkPropertyMetadata(true, VisiblePropertyChanged));

    /// <summary>
    /// Identifies the <see cref="IsVisibleInMenu"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsVisibleInMenuProperty =
      DependencyProperty.Register("IsVisibleInMenu", typeof(bool), typeof(CommandModel), new FrameworkPropertyMetadata(true, VisibleInMenuPropertyChanged));

    /// <summary>
    /// Identifies the <see cref="IsVisibleInToolBar"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsVisibleInToolBarProperty =
      DependencyProperty.Register("IsVisibleInToolBar", typeof(bool), typeof(CommandModel), new FrameworkPropertyMetadata(true, VisibleInToolBarPropertyChanged));

    /// <summary>
    /// Identifies the <see cref="IsDefaultCommand"/> dependency property.
    /// </summary>
    /// <remarks>
    /// Binding sur FileMenu.Command
    /// </remarks>
    public static readonly DependencyProperty IsDefaultCommandProperty =
      DependencyProperty.Register("IsDefaultCommand", typeof(bool), typeof(CommandModel), new FrameworkPropertyMetadata(false));

    #endregion

    #region Member Data

    /// <summary>
    /// An underscore here means no accelerator has been chosen, and the AcceleratorKey setter
    /// ignores an underscore, so this value can only be the initial one.
    /// </summary>
    char m_acceleratorKey = '_';
    CommandCollection m_commandCollection;
    bool m_isDisposed;
    /// <summary>
    /// One binding per element, so repeated GetCommandBinding calls for the same element return the
    /// same instance, and ReleaseCommandBinding can unhook exactly that instance.
    /// </summary>
    Dictionary<UIElement, CommandBinding> m_uiMappings;

    #endregion

    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    protected CommandModel()
      : this(null, null, true)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    protected CommandModel(bool isVisible)
      : this(null, null, isVisible)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="inputGestures">Raccourci du clavier</param>
    protected CommandModel(InputGestureCollection inputGestures)
      : this(null, inputGestures, true)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="inputGestures">Raccourci du clavier</param>
    protected CommandModel(InputGestureCollection inputGestures, bool isVisible)
      : this(null, inputGestures, isVisible)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    protected CommandModel(RoutedUICommand command)
      : this(command, null, true)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="inputGestures">Raccourci du clavier</param>
    protected CommandModel(RoutedUICommand command, InputGestureCollection inputGestures)
      : this(command, inputGestures, true)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    protected CommandModel(RoutedUICommand command, bool isVisible)
      : this(command, null, isVisible)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="inputGestures">Raccourci du clavier</param>
    protected CommandModel(RoutedUICommand command, InputGestureCollection inputGestures, bool isVisible)
    {
      // The map and sub-command collection are created before any property is set, because setting
      // Name below runs callbacks, and Dispose and the sub-command members rely on both existing.
      m_uiMappings = new Dictionary<UIElement, CommandBinding>();
      m_commandCollection = new CommandCollection();

      // Each visibility switch fires its change event only when the value differs from the
      // registered default of true, so passing false is the only case that raises IsVisibleChanged
      // here.
      IsVisible = isVisible;
      IsVisibleInMenu = true;
      IsVisibleInToolBar = true;

      if (command != null)
      {
        Command = command;
      }
      else
      {
        // Without a given command a new unnamed one is created, so Command is never null after
        // construction and later code reads it without checks.
        Command = new RoutedUICommand();
      }

      if (inputGestures != null)
      {
        // Gestures go onto the command itself, so a RoutedUICommand shared with other code gains
        // these shortcuts everywhere it is used.
        Command.InputGestures.AddRange(inputGestures);
      }
      // Name is set last, after gestures are added, so OnNameChanged builds NameWithShortcut with
      // the complete shortcut list. Text wins over Name unless it is null, empty or whitespace.
      Name = String.IsNullOrWhiteSpace(Command.Text) ? Command.Name : Command.Text;
    }

    #endregion

    #region Abstract methods
    /// <summary>
    /// Executed method.
    /// </summary>
    protected abstract void OnExecuted(object sender, ExecutedRoutedEventArgs e);
    #endregion

    #region Public Properties
    #region Icon And Names

    /// <summary>
    /// Gets the icon source.
    /// </summary>
    /// <value>The icon source.</value>
    public string IconSource
    {
      get { return (string)GetValue(IconSourceProperty); }
      // A protected setter lets only subclasses choose the icon; each change raises
      // PropertyChanged with "Icon" so bindings on Icon rebuild the image.
      protected set { SetValue(IconSourceProperty, value); }
    }

    /// <summary>
    /// Handles changes to the icon source property.
    /// </summary>
    static void OnIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommandModel master = d as CommandModel;
      if (master != null)
        master.OnPropertyChanged(PropIcon);
    }

    /// <summary>
    /// Gets or sets the Name.
    /// </summary>
    /// <value>The Name.</value>
    public string Name
    {
      get { return (string)GetValue(NameProperty); }
      set { SetValue(NameProperty, value); }
    }

    /// <summary>
    /// Handles changes to the Name property.
    /// </summary>
    static void OnNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommandModel master = d as CommandModel;
      if (master != null)
      {
        // Both derived names must be rebuilt whenever Name changes, since neither stores a link
        // back to Name.
        master.PropagateAcceleratorChanges();
        master.UpdateNameWithShortcut();
      }
    }

    /// <summary>
    /// Name coersion
    /// </summary>
    static object CoerceName(DependencyObject d, object value)
    {
      // A null or non-string value passes through untouched. Otherwise "&amp;" becomes "&", so
      // "Save &amp; Close" becomes "Save & Close".
      if (value is String == false) return value;
      // ok for menu item, but not for a button
      return (value as String).Replace("&amp;", "&");
    }

    /// <summary>
    /// Gets or sets the name with accelerator.
    /// </summary>
    /// <value>The name with accelerator.</value>
    public string NameWithAccelerator
    {
      get { return (string)GetValue(NameWithAcceleratorProperty); }
      private set { SetValue(sm_NameWithAcceleratorPropertyKey, value); }
    }

    /// <summary>
    /// Gets or sets the name with shortcut.
    /// </summary>
    /// <value>The name with shortcut.</value>
    public string NameWithShortcut
    {
      get { return (string)GetValue(NameWithShortcutProperty); }
      private set { SetValue(sm_NameWithShortcutPropertyKey, value); }
    }
    #endregion
    #region Visibility

    /// <summary>
    /// Gets or sets a value indicating whether this command is visible.
    /// </summary>
    public bool IsVisible
    {
      get { return (bool)GetValue(IsVisibleProperty); }
      set { SetValue(IsVisibleProperty, value); }
    }

    /// <summary>
    /// Visibles the property changed.
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    static void VisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommandModel master = d as CommandModel;
      if (master != null)
        master.RaisePropertyChanged(master.IsVisibleChanged);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this command is visible in Menu.
    /// Keep in mind that Ribbon MenuITEM and Button are different entities
    /// so this property is needed to tell what to show up in Menu.
    /// </summary>
    /// <value><c>true</c> if this instance is visible in menu; otherwise, <c>false</c>.</value>
    public bool IsVisibleInMenu
    {
      get { return (bool)GetValue(IsVisibleInMenuProperty); }
      set { SetValue(IsVisibleInMenuProperty, value); }
    }

    /// <summary>
    /// Visibles the in menu property changed.
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    static void VisibleInMenuPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommandModel master = d as CommandModel;
      if (master != null)
        master.RaisePropertyChanged(master.IsVisibleInMenuChanged);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this command is visible in tool bar.
    /// Keep in mind that Ribbon MenuITEM and Button are different entities
    /// so this property is needed to tell what to show up in ToolBar.
    /// </summary>
    /// <value><c>true</c> if this instance is visible in tool bar; otherwise, <c>false</c>.</value>
    public bool IsVisibleInToolBar
    {
      get { return (bool)GetValue(IsVisibleInToolBarProperty); }
      set { SetValue(IsVisibleInToolBarProperty, value); }
    }

    /// <summary>
    /// Visibles the in tool bar property changed.
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    static void VisibleInToolBarPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommandModel master = d as CommandModel;
      if (master != null)
        master.RaisePropertyChanged(master.IsVisibleInToolBarChanged);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this command is the default one of its parent.
    /// </summary>
    public bool IsDefaultCommand
    {
      get { return (bool)GetValue(IsDefaultCommandProperty); }
      set { SetValue(IsDefaultCommandProperty, value); }
    }
    #endregion
    #region Command Events

    /// <summary>
    /// Events raised when <see cref="IsVisible"/> property value change.
    /// </summary>
    public event EventHandler IsVisibleChanged;

    /// <summary>
    /// Events raised when <see cref="IsVisibleInMenu"/> property value change.
    /// </summary>
    public event EventHandler IsVisibleInMenuChanged;

    /// <summary>
    /// Events raised when <see cref="IsVisibleInToolBar"/> property value change.
    /// </summary>
    public event EventHandler IsVisibleInToolBarChanged;
    #endregion
    /// <summary>
    /// Gets a command used in Office7 Ribbon
    /// </summary>
    public Image Icon
    {
      get
      {
        // A new image is built on every read, so callers binding to Icon get a separate instance
        // each time rather than a shared one.
        if (IconSource == null) return null;
        return new GreyableImage(IconSource);
      }
    }

    /// <summary>
    /// Gets the accelerator key.
    /// </summary>
    public char AcceleratorKey
    {
      get { return m_acceleratorKey; }
      protected set
      {
        // An underscore is refused because it is the accelerator marker that gets inserted into
        // the name; the stored key keeps its previous value.
        if (value == '_') return;
        if (m_acceleratorKey != value)
        {
          m_acceleratorKey = value;
          PropagateAcceleratorChanges();
        }
      }
    }

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>The command.</value>
    public RoutedUICommand Command { get; private set; }
    #region GetUI-Wrapper
    /// <summary>
    /// Get the command binding of to it.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <returns></returns>
    public CommandBinding GetCommandBinding(UIElement element)
    {
      // Without an element the binding is built fresh and never stored, so ReleaseCommandBinding
      // cannot find it later and the caller owns it.
      if (element == null) return new CommandBinding(Command, OnExecuted, OnCanExecute);
      if (m_uiMappings.ContainsKey(element) == false)
      {
        m_uiMappings[element] = new CommandBinding(Command, OnExecuted, OnCanExecute);
      }
      return m_uiMappings[element];
    }

    /// <summary>
    /// Release command binding from its UI element.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <param name="commandBinding">The command binding.</param>
    public void ReleaseCommandBinding(UIElement element, CommandBinding commandBinding = null)
    {
      if (element == null || m_uiMappings.ContainsKey(element) == false) return;
      // When a binding is given it must be the one stored for the element; otherwise nothing is
      // released, so an old binding cannot remove a newer one.
      if (commandBinding != null && m_uiMappings[element] != commandBinding) return;
      commandBinding = m_uiMappings[element];
      commandBinding.CanExecute -= OnCanExecute;
      commandBinding.Executed -= OnExecuted;
      m_uiMappings.Remove(element);
    }
    #endregion

    /// <summary>
    /// Gets if command is disposed
    /// </summary>
    public bool IsDisposed
    {
      get { return m_isDisposed; }
    }
    #endregion

    #region Public SubCommands management members
    /// <summary>
    /// Gets the sub commands.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyObservableCollection<CommandModel> SubCommands
    {
      get { return m_commandCollection.Commands; }
    }

    public RoutedUICommand MainButtonCommand
    {
      get
      {
        // Only the first sub-command flagged as default counts; with none flagged the result is
        // null.
        CommandModel c = m_commandCollection.Commands.Where(_ => _.IsDefaultCommand).FirstOrDefault();
        if (c == null)
          return null;
        return c.Command;
      }
    }

    /// <summary>
    /// Gets the visible command.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyObservableCollection<CommandModel> VisibleSubCommands
    {
      get { return m_commandCollection.VisibleCommands; }
    }

    /// <summary>
    /// Gets the tool bar sub commands.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyObservableCollection<CommandModel> ToolBarSubCommands
    {
      get { return m_commandCollection.ToolBarCommands; }
    }

    /// <summary>
    /// Gets the menu sub commands.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyObservableCollection<CommandModel> MenuSubCommands
    {
      get { return m_commandCollection.MenuCommands; }
    }
    #endregion

    #region PropertyChanged

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Protected members

    #region Dispose management

    /// <summary>
    /// Raises the command can execute event.
    /// </summary>
    protected virtual void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // After disposal CanExecute is left unchanged and the event is not handled, so routing
      // continues past this command.
      if (IsDisposed) return;
      e.CanExecute = true;
      e.Handled = true;
      // With sub-commands the parent can run if any one can. The loop stops at the first
      // sub-command reporting true. If every one says false, the last answer is kept.
      if (SubCommands != null && SubCommands.Count() > 0)
      {
        System.Collections.ObjectModel.ReadOnlyObservableCollection<CommandModel> subCommands = SubCommands;
        IEnumerable<CommandModel> commands = subCommands.Where(c => c != null);
        foreach (CommandModel command in commands)
        {
          command.OnCanExecute(sender, e);
          if (e.CanExecute) break;
        }
      }
    }
    #endregion

    /// <summary>
    /// Begins the Subcommands update.
    /// </summary>
    /// <returns></returns>
    protected IDisposable BeginSubcommandsUpdate()
    {
      return m_commandCollection.BeginUpdate();
    }

    #endregion

    #region Public SubCommands management methods
    /// <summary>
    /// Adds sub command
    /// </summary>
    /// <param name="commands">The commands.</param>
    public void AddSubCommand(params CommandModel[] commands)
    {
      if (IsDisposed || commands == null || commands.Length == 0) return;
      // Grouping all additions in one update scope lets the collection treat the batch as one
      // change instead of one per command.
      using (BeginSubcommandsUpdate())
      {
        foreach (CommandModel command in commands)
        {
          m_commandCollection.AddCommand(command);
        }
      }
    }

    /// <summary>
    /// Removes the sub command.
    /// </summary>
    /// <param name="commands">The commands.</param>
    public void RemoveSubCommand(params CommandModel[] commands)
    {
      if (IsDisposed || commands == null || commands.Length == 0) return;
      using (BeginSubcommandsUpdate())
      {
        foreach (CommandModel command in commands)
        {
          m_commandCollection.RemoveCommand(command);
        }
      }
    }

    /// <summary>
    /// Clears the sub commands.
    /// </summary>
    /// <param name="disposeCommands">if set to <c>true</c> dispose the commands.</param>
    public void ClearSubCommands(bool disposeCommands = true)
    {
      // Sub-commands are disposed by default; pass false when the same commands are still used
      // somewhere else.
      if (IsDisposed) return;
      using (BeginSubcommandsUpdate())
      {
        m_commandCollection.ClearCommands(disposeCommands);
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Releases the command bindings and the sub commands.
    /// </summary>
    public void Dispose()
    {
      if (IsDisposed == false)
      {
        // A copy is iterated because ReleaseCommandBinding removes entries from the dictionary
        // while the loop is running.
        foreach (KeyValuePair<UIElement, CommandBinding> element in m_uiMappings.ToList())
        {
          ReleaseCommandBinding(element.Key, element.Value);
        }
        m_commandCollection.Dispose();
        OnDispose();
        // The flag is set only after OnDispose, so an override still sees IsDisposed as false and
        // may use the sub-command methods.
        m_isDisposed = true;
      }
    }

    /// <summary>
    /// Called when command disposed.
    /// </summary>
    public virtual void OnDispose()
    {
      // no--op
    }
    #endregion

    #region Private members

    /// <summary>
    /// Triggers an event to be fired
    /// </summary>
    void RaisePropertyChanged(EventHandler eventHandler)
    {
      // only fire the event if there are subscribers
      if (eventHandler != null)
      {
        // fire off the event, passing along the event arguments
        eventHandler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Notfies all the event subscribers of an event.
    /// </summary>
    /// <param name="propertyName"></param>
    void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Propagates the accelerator changes.
    /// </summary>
    private void PropagateAcceleratorChanges()
    {
      NameWithAccelerator = Name;

      // A key of zero means no accelerator. Matching ignores case, so key 's' in "Save" gives
      // "_Save"; only the first match is marked.
      if (!string.IsNullOrEmpty(Name)
        && Name != string.Empty  // name replaced ...
        && AcceleratorKey != 0)
      {
        int idx = Name.IndexOf(AcceleratorKey.ToString(), StringComparison.OrdinalIgnoreCase);
        if (-1 != idx)
        {
          NameWithAccelerator = Name.Insert(idx, "_"); //with just 1 _ it display a carat on the accelerator key letter.
        }
      }
    }

    /// <summary>
    /// Updates the name with shortcut.
    /// </summary>
    private void UpdateNameWithShortcut()
    {
      StringBuilder shortcutBuilder = new StringBuilder(Name ?? string.Empty);
      bool firstShortCut = true;

      // Only key gestures are listed, and duplicate display strings are dropped. For example,
      // "Copy" with Ctrl+C and Ctrl+Insert gives "Copy (Ctrl+C/Ctrl+Insert)".
      foreach (string text in Command.InputGestures.OfType<KeyGesture>().Select(_ => _.DisplayString).Distinct())
      {
        // The space is skipped when the name is empty, so the text begins directly with "(".
        if (firstShortCut && shortcutBuilder.Length > 0)
          shortcutBuilder.Append(' ');
        shortcutBuilder.Append(firstShortCut ? '(' : '/');
        shortcutBuilder.Append(text);
        firstShortCut = false;
      }
      if (firstShortCut == false) shortcutBuilder.Append(")");
      NameWithShortcut = shortcutBuilder.ToString();
    }
    #endregion
  }
}
