/*
 * Runs the importer's main window: it splits the process command line into options, fills the
 * dialog from them, checks the V7 and V8 directories and runs an Importer on a thread-pool thread.
 * The window and a running import share state through Importer's static Processing,
 * CancelRequested, CloseOnComplete and ViewLog members. SetCancelClose and InitiateClose are
 * static and find the window through Application.Current, so code holding no window reference can
 * call them. MessageManager is wired up in the constructor before options are applied, since a
 * -Start option begins processing from inside the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BRANELOR.Cyrarex.Util;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Shown for -Help or -?; the parser also accepts aliases not listed here (V7Path, V8Path,
        /// Log, Open, ExitOnFinish) and a leading / instead of -.
        /// </summary>
        private const string helpText = 
            "Command line options are as follows:\r\n" +
            "\r\n" +
            "-V7=\r\n" +
            "The Version 7 Project Directory.\r\n" + 
            "\r\n" +
            "-V8=\r\n" +
            "The Version 8 Project Directory.\r\n" +
            "\r\n" +
            "-Start\r\n" +
            "Option to automatically start the import process.\r\n" +
            "\r\n" +
            "-CreateLog=\r\n" +
            "Option to control log file creation. Valid options are Yes (the default) and No.\r\n" +
            "\r\n" +
            "-OpenLog=\r\n" +
            "Option to control automatic viewing of log file following process completion. Valid options are Yes and No (the default).\r\n" +
            "\r\n" +
            "-Exit\r\n" +
            "Option to automatically close the Project Importer following process completion.\r\n" +
            "\r\n" +
            "-Help\r\n" +
            "Help on command line options.";

        /// <summary>
        /// Full path of the Cyrarex executable expected in this assembly's folder; handed to the
        /// Importer together with the launch choice.
        /// </summary>
        private string _guiPath;
        /// <summary>
        /// Set once at construction; when false, BeginProcessing ignores the launch check box.
        /// </summary>
        public bool GUIFound { get; set; }

        public Window1()
        {
            // Arguments are split before InitializeComponent but applied only after it, because
            // ProcessCommandLineArgs writes into the dialog's controls.
            string[] args = GetCommandLineArgs();

            // Determine the location of the GUI
            Assembly assembly = Assembly.GetExecutingAssembly();
            string directory = Path.GetDirectoryName(assembly.Location);
            // Launching the project in Cyrarex after the import is offered only when this
            // executable sits beside the importer.
            _guiPath = directory + @"\BRANELOR.Cyrarex.exe";

            GUIFound = File.Exists(_guiPath);

            InitializeComponent();

            // Now we can initialize the GUI logging and other things that require the GUIPath
            chkEnableLog.IsChecked = LogManager.LogEnabled;

            // MessageManager gets this window's Dispatcher and the list is bound to its collection
            // before any option can start an import, so errors from an auto-start are shown.
            MessageManager.Dispatcher = Dispatcher;
            MessageList.ItemsSource = MessageManager.Messages;
            // With no arguments the dialog keeps its defaults and waits for the user.
            if (args.Length > 0)
            {
                ProcessCommandLineArgs(args);
            }
        }


        /// <summary>
        /// Windows only provides a single string that represents the command line.  This splits it into an array
        /// </summary>
        /// <returns></returns>
        private string[] GetCommandLineArgs()
        {
            List<string> args = new List<string>();
            // Holds the characters of the token being built.
            string curString = "";
            bool inQuote = false;

            // From http://stackoverflow.com/questions/2636428/how-to-parse-the-cmdargs-string-into-something-like-stringargs-in-the-main-fun

            string command_line = Environment.CommandLine;

            // Splits on spaces outside quotes; quote marks toggle the state and are dropped, so
            // "C:\My Dir" becomes the single argument C:\My Dir. Quotes cannot be escaped, and
            // runs of spaces give no empty arguments because only non-blank tokens are kept.
            foreach (char c in  command_line)
            {
                if (c == 34) // ASCII Quote Symbol
                { 
                    inQuote = !inQuote; 
                }
                else if ((c == ' ') && !inQuote)
                {
                    // Delimiter
                    if (curString.Trim().Length > 0)
                    {
                        // Tokens are trimmed, so whitespace other than a plain space is removed
                        // only at their ends; a tab inside a token stays in it.
                        args.Add(curString.Trim());
                        curString = "";
                    }
                }
                else
                {
                    curString += c;
                }
                
            }

            // Add the last element
            if (curString.Trim().Length > 0)
            {
                args.Add(curString.Trim());
            }

            // Remove the first command line argument
            // this is the name of the process with may or may not be quoted
            // so remove it if it ends in .exe
            if ((args.Count > 0) && args[0].ToLower().EndsWith(".exe"))
            {
                // If the program path does not end in .exe it stays in the list and is ignored
                // later unless its text matches an option name.
                args.RemoveAt(0);
            }

            return args.ToArray();
        }

        /// <summary>
        /// Helper function to interpret command line options
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private bool IsTrue(string s)
        {
            // Only y, yes and true count as true, in any case and with surrounding spaces;
            // anything else, such as no or 1, is false.
            string sLower = s.ToLower().Trim();

            return (sLower == "y") ||
                 (sLower == "yes") ||
                 (sLower == "true");
        }


        /// <summary>
        /// Process any command line arguments and set dialog properties as required
        /// </summary>
        /// <param name="cmdArgs"></param>
        private void ProcessCommandLineArgs(string[] cmdArgs)
        {
            // Parameters
            // <exe path> \CommandVersion7\ \CommandVersion8\ Start=Yes|No
            
            string V7Dir = "";
            string V8Dir = "";
            // StartImport, CloseOnComplete and ViewLog start off and logging starts on, so a bare
            // flag such as -Start turns an option on and only a value not read as true turns it
            // off.
            bool StartImport = false;
            bool CloseOnComplete = false;
            bool LogEnabled = true;
            bool ViewLog = false;
            bool Help = false;
            string[] cmdArg;

            foreach (string arg in cmdArgs)
            {
                // Splitting on '=' cuts a value that contains '='; the V7 and V8 cases join the
                // pieces back with the '=' signs, and other options read only the first piece.
                cmdArg = arg.Split(new char[] { '=' });
                // Remove starting Slash or dash if present
                if (cmdArg[0].StartsWith("-") || cmdArg[0].StartsWith("/"))
                {
                    // Only one leading - or / is removed, so --V7=... reaches the switch as -v7
                    // and matches nothing.
                    cmdArg[0] = cmdArg[0].Substring(1);
                }

                // Names match case-insensitively after trimming and unknown names are skipped. A
                // repeated option keeps its last value, except V7 and V8, whose text is appended
                // to what earlier occurrences built.
                switch (cmdArg[0].Trim().ToLower())
                {
                    case "?":
                    case "help":
                        Help = true;
                        break;
                    case "v7path":
                    case "v7":
                        if (cmdArg.Length > 1)
                        {
                            // Example: -V7=C:\a=b arrives as the pieces -V7, C:\a and b; the loop
                            // rebuilds C:\a=b and strips any quote marks. A bare -V7 leaves the
                            // path empty.
                            for (int i = 1; i < cmdArg.Length; i++)
                            {
                                V7Dir += (i > 1 ? "=" : "") + cmdArg[i].Replace("\"", "");
                            }
                        }
                        break;
                    case "v8path":
                    case "v8":
                        if (cmdArg.Length > 1)
                        {
                            for (int i = 1; i < cmdArg.Length; i++)
                            {
                                V8Dir += (i > 1 ? "=" : "") + cmdArg[i].Replace("\"", "");
                            }
                        }
                        break;
                    case "createlog":
                    case "log":
                        // A present but blank value, as in -CreateLog=, counts as Yes, the same as
                        // the bare flag; Start, OpenLog and Exit follow the same pattern.
                        if ((cmdArg.Length > 1) && (cmdArg[1].Trim().Length > 0))
                        {
                            LogEnabled = IsTrue(cmdArg[1]);
                        }
                        else
                        {
                            LogEnabled = true;
                        }
                        break;
                    case "start":
                        if ((cmdArg.Length > 1) && (cmdArg[1].Trim().Length > 0))
                        {
                            StartImport = IsTrue(cmdArg[1]);
                        }
                        else
                        {
                            StartImport = true;
                        }
                        break;
                    case "openlog":
                    case "open":
                        if ((cmdArg.Length > 1) && (cmdArg[1].Trim().Length > 0))
                        {
                            ViewLog = IsTrue(cmdArg[1]);
                        }
                        else
                        {
                            ViewLog = true;
                        }
                        break;
                    case "exit":
                    case "exitonfinish":
                        if ((cmdArg.Length > 1) && (cmdArg[1].Trim().Length > 0))
                        {
                            CloseOnComplete = IsTrue(cmdArg[1]);
                        }
                        else
                        {
                            CloseOnComplete = true;
                        }
                        break;
                }
            }

            // Help only shows the text in a modal box; once it is closed the other options in the
            // same command are still applied, including -Start.
            if (Help)
            {
                MessageBox.Show(helpText);
            }

            // Both directory fields are overwritten even when no V7 or V8 option was given, which
            // leaves them empty.
            DirectoryV7.Text = V7Dir;
            DirectoryV8.Text = V8Dir;
            chkEnableLog.IsChecked = LogEnabled;

            // These go to Importer's static members rather than to dialog controls; this window
            // does not read them again.
            Importer.CloseOnComplete = CloseOnComplete;
            Importer.ViewLog = ViewLog;

            // Auto-start goes through the same checks as the Start button, so bad directories are
            // reported instead of imported.
            if (StartImport)
            {
                BeginProcessing();
            }
        }

        /// <summary>
        /// One button serves both roles: during an import it asks for confirmation and only sets
        /// Importer.CancelRequested, which the directory processing checks before each file group;
        /// otherwise it closes the window.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Importer.Processing)
            {
                if (System.Windows.MessageBox.Show("Are you sure you wish to cancel the current Import?",
                    "Cancel Import", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Importer.CancelRequested = true;
                }
            }
            else
            {
                Close();
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            BeginProcessing();
        }


        /// <summary>
        /// Collect the dialog settings and start the import processing.
        /// </summary>
        private void BeginProcessing()
        {
            // Clearing first means the list shows only this run's messages, validation errors
            // included.
            MessageManager.Clear();

            // IsChecked is nullable; only an explicit true enables logging, and the value is read
            // once here for the whole run.
            LogManager.LogEnabled = chkEnableLog.IsChecked == true;
            DirectoryHelper V7Dir;
            DirectoryHelper V8Dir;
            string V7ProjectName;
            bool LaunchGUI;


            // Check for valid directories

            if ((DirectoryV7.Text.Trim() == "") ||
                !(Directory.Exists(DirectoryV7.Text)))
            {
                MessageManager.Add(MessageLevel.Error, "The Cyrarex Version 7 directory listed does not exist.");
                return;
            }

            // Unlike V7, the V8 directory only has to be non-blank at this point; if it is missing
            // it is created further down.
            if (DirectoryV8.Text.Trim() == "")
            {
                MessageManager.Add(MessageLevel.Error, "The Cyrarex Version 8 directory listed is not valid.");
                return;
            }

            // A trailing backslash is added and then every backslash is doubled before
            // DirectoryHelper is built, so C:\Proj becomes C:\\Proj\\.
            V7Dir = new DirectoryHelper((DirectoryV7.Text + "\\").Replace(@"\", @"\\"));
            V8Dir = new DirectoryHelper((DirectoryV8.Text + "\\").Replace(@"\", @"\\"));
            // A blank project name falls back to Project.
            V7ProjectName = ProjectFileName.Text.Trim().Length > 0 ? ProjectFileName.Text.Trim() : "Project";
            // Launching is requested only if the executable was found and the box is explicitly
            // checked.
            LaunchGUI = GUIFound && chkLaunchGUI.IsChecked == true;

            // The nesting check runs before the V8 directory is created, so a nested V8 path is
            // rejected without leaving a new folder behind.
            if (!V7Dir.Exists)
            {
                MessageManager.Add(MessageLevel.Error, "The Cyrarex Version 7 directory listed does not exist");
                return;
            }
            else if (!CheckDirNesting(V7Dir, V8Dir))
            {
                return;
            }
            else if (!V8Dir.Exists)
            {
                bool created = false;
                try
                {
                    // Any exception from creation is treated the same as a result that does not
                    // exist, so the user gets the error message below instead of an unhandled
                    // exception.
                    created = Directory.CreateDirectory(V8Dir.FullPath).Exists;
                }
                catch (Exception)
                {
                    // Reported below as a directory that could not be created
                }
                if (created)
                {
                    // The message shows the text the user typed, not the doubled-backslash path.
                    MessageManager.Add(MessageLevel.Info, "Created the Version 8 directory (" + DirectoryV8.Text + ")");
                }
                else
                {
                    MessageManager.Add(MessageLevel.Error, "Could not create the Version 8 directory. Check that you have permission to create a directory at the nominated location.");
                    return;
                }
            }

            // Create an importer and run it
            Importer Imp = new Importer(V7Dir, V8Dir, V7ProjectName, _guiPath, LaunchGUI, this, Dispatcher);
            // The import runs off the UI thread; the Importer was given this window and its
            // Dispatcher in its constructor.
            System.Threading.ThreadPool.QueueUserWorkItem((state) =>
                {
                    Imp.ImportProjectDirs();
                });
        }


        /// <summary>
        /// Check that one directory is not nested within another
        /// </summary>
        /// <param name="DirV7"></param>
        /// <param name="DirV8"></param>
        /// <returns></returns>
        private bool CheckDirNesting(DirectoryHelper DirV7, DirectoryHelper DirV8)
        {
            // Both directions are tested so neither tree may contain the other; the first failing
            // test adds its error and returns false, and BeginProcessing then stops.
            if (DirV7.IsParent(DirV8))
            {
                MessageManager.Add(MessageLevel.Error, "The Cyrarex Version 8 project directory cannot be a subdirectory of the Version 7 project directory");
                return false;
            }

            if (DirV8.IsParent(DirV7))
            {
                MessageManager.Add(MessageLevel.Error, "The Cyrarex Version 7 project directory cannot be a subdirectory of the Version 8 project directory");
                return false;
            }
            return true;
        }

        private void btnPickV7Dir_Click(object sender, RoutedEventArgs e)
        {
            string DirName = DirectoryV7.Text;
            // The picker starts from the current text, and the field changes only when it returns
            // true, so a cancelled pick leaves it as it was.
            if (DirectoryPicker.PickDirectory(ref DirName))
            {
                DirectoryV7.Text = DirName;
            }
        }

        private void btnPickV8Dir_Click(object sender, RoutedEventArgs e)
        {
            string DirName = DirectoryV8.Text;
            if (DirectoryPicker.PickDirectory(ref DirName))
            {
                DirectoryV8.Text = DirName;
            }
        }


        /// <summary>
        /// Update the UI when the import is either starting or stopping.
        /// </summary>
        public static void SetCancelClose()
        {
            // It returns without change when there is no application or the main window is of
            // another type; since it touches controls, it must run on the UI thread.
            if (System.Windows.Application.Current != null)
            {
                if (System.Windows.Application.Current.MainWindow is Window1)
                {
                    Window1 MainWin = System.Windows.Application.Current.MainWindow as Window1;

                    // While Importer.Processing is true every input that would change the run is
                    // disabled, and the captions switch between _Cancel/Processing and
                    // _Close/_Start; the underscore marks the access key.
                    MainWin.btnPickV7Dir.IsEnabled = !Importer.Processing;
                    MainWin.btnPickV8Dir.IsEnabled = !Importer.Processing;
                    MainWin.DirectoryV7.IsEnabled = !Importer.Processing;
                    MainWin.DirectoryV8.IsEnabled = !Importer.Processing;
                    MainWin.chkEnableLog.IsEnabled = !Importer.Processing;
                    MainWin.BtnCancel.Content = Importer.Processing ? "_Cancel" : "_Close";
                    MainWin.BtnOK.IsEnabled = !Importer.Processing;
                    MainWin.BtnOK.Content = Importer.Processing ? "Processing" : "_Start";

                    // View Log is enabled only when no import is running, LogManager.LastLog is
                    // non-empty and the log box is explicitly checked.
                    MainWin.btnViewLog.IsEnabled = (!Importer.Processing) && (LogManager.LastLog.Length > 0)
                        && MainWin.chkEnableLog.IsChecked.HasValue
                        && MainWin.chkEnableLog.IsChecked.Value;

                }
            }
        }


        /// <summary>
        /// Button Handlers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewLog_Click(object sender, RoutedEventArgs e)
        {
            LogManager.ViewLog();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Check if we are currently busy. Close if altered if so.
            if (Importer.Processing)
            {
                // Only an answer of No keeps the window open; with no import running the window
                // closes without asking.
                if (System.Windows.MessageBox.Show("Are you sure you wish to close the Project Importer?\nThe current import will be cancelled and files may be left in an unstable state.",
                    "Cancel Project Import", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Close() raises Window_Closing, so if Importer.Processing is still true the confirmation
        /// prompt still appears; like SetCancelClose, it must be called on the UI thread.
        /// </summary>
        public static void InitiateClose()
        {
            if (System.Windows.Application.Current != null)
            {
                if (System.Windows.Application.Current.MainWindow is Window1)
                {
                    (System.Windows.Application.Current.MainWindow as Window1).Close();
                }
            }
        }
    }
}
