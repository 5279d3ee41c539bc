namespace BRANELOR.Cyrarex.ProjectImporter {
	using System;
	using System.IO;
	using System.Xml.Serialization;
	using System.Windows;
	using BRANELOR.Cyrarex.Util;
	using System.Xml.Linq;

	public class Importer {
		DirectoryHelper _topLevelDirV8;
		DirectoryHelper _topLevelDirV7;
		string _projectName;
		string _guiPath;
		bool _launchGUI;
		Window _mainWindow;
		System.Windows.Threading.Dispatcher _dispatcher;

		public static string ProjectFileExt = ".fcproj";

		public static bool Processing = false;
		public static bool CancelRequested = false;
		public static bool ViewLog = false;
		public static bool CloseOnComplete = false;

		public Importer(DirectoryHelper V7DirTop, DirectoryHelper V8DirTop, string ProjectName, string GUIPath, bool LaunchGUI, Window MainWindow, System.Windows.Threading.Dispatcher Dispatcher)
		{
			_topLevelDirV8 = V8DirTop;
			_topLevelDirV7 = V7DirTop;
			_projectName = ProjectName;
			_guiPath = GUIPath;
			_launchGUI = LaunchGUI;
			_mainWindow = MainWindow;
			_dispatcher = Dispatcher;
		}

		internal void ImportProjectDirs() {
			CancelRequested = false;
			Processing = true;
			SetCancelCloseButton();

			_topLevelDirV8.Update();
			_topLevelDirV7.Update();

			if (!_topLevelDirV8.Exists) { 
				ReportingCallback("The nominated Version 8 Project directory doesn't exist.");
				Processing = false;
				SetCancelCloseButton();
				return;
			}

			if (!_topLevelDirV7.Exists) { 
				ReportingCallback("The nominated Version 7 Project directory doesn't exist.");
				Processing = false;
				SetCancelCloseButton();
				return;
			}
 
			if (!LogManager.CreateLog(_topLevelDirV8.FullPath)) {
				ReportingCallback("Failed to create a log file in nominated Version 8 Project directory");
				Processing = false;
				SetCancelCloseButton();
				return;
			}

			LogManager.AddFormat("Processing of path {0} started", true, _topLevelDirV7.FullPath, DateTime.Now);

			MessageManager.Add(MessageLevel.Info, "Starting Import");
			DirectoryRecursor.Process(	_topLevelDirV7.FullPath,	// Start directory
						null,					// File callback
						DirCallback,			// Directory callback
						ReportingCallback,		// Reporting Callback
						this,
						true					// Process Includes
			);

			if (CancelRequested) {
				MessageManager.Add(MessageLevel.Info, "Import Cancelled");
				LogManager.Add("Processing Cancelled.", true);

				_dispatcher.Invoke(new Action(() => {
					System.Windows.MessageBox.Show(_mainWindow, "Import Cancelled.");
				}));
			}
			else {
				string PrjFileName = Path.Combine(_topLevelDirV8.FullPath, _projectName + ProjectFileExt);
				CreateProjectFile(PrjFileName);

				MessageManager.Add(MessageLevel.Info, "Import Complete");
				LogManager.Add("Processing Completed.", true);

				if (_launchGUI) {
					try {
                        System.Diagnostics.Process prc = new System.Diagnostics.Process();
                        prc.StartInfo.FileName = _guiPath;
                        prc.StartInfo.Arguments = "\"" + PrjFileName + "\"";                      
                        prc.Start();
			
					}
					catch {
						_dispatcher.Invoke(new Action(() => {
							System.Windows.MessageBox.Show(_mainWindow, "Import Completed. There was an error launching the GUI.");
						}));
					}
				}
				else {
					_dispatcher.Invoke(new Action(() => {
						System.Windows.MessageBox.Show(_mainWindow, "Import Completed.");
					}));

				}
			}

			LogManager.CloseLog();
			Processing = false;
			SetCancelCloseButton();

			if (ViewLog) {
				LogManager.ViewLog();
			}

			ViewLog = false;

			if (CloseOnComplete) {
				MessageManager.Dispatcher.BeginInvoke(new Action(() => { Window1.InitiateClose(); }));
			}
		}

		private void CreateProjectFile(string projectFile) {
			XDocument doc = new XDocument(
                                new XComment("Cyrarex Project File - Do Not Edit"),
                                new XElement("Project")
							);

			try {
				doc.Save(projectFile);
				MessageManager.Add(MessageLevel.Info, "Created project file");
				LogManager.Add("Created project file.", true);
			}
			catch {
				//ignore errors
			}
		}

		private void SetCancelCloseButton() {
			MessageManager.Dispatcher.BeginInvoke(new Action(() => { Window1.SetCancelClose(); }));
		}

		public DirectoryRecursorDirective DirCallback(string DirnameV7, object Extra, DirectoryRecursor.ReportingCallback RepFn) {
			String DirV7 = DirnameV7;
			String DirV8 = V8DirFromV7Dir(DirV7);
			Importer obj = (Importer)Extra;
			DirectoryHelper DH = new DirectoryHelper(DirV8);

			if (CancelRequested) {
				return DirectoryRecursorDirective.Stop;
			}

			if (!DH.Exists) {
				MessageManager.Add(MessageLevel.Info, "Creating directory: " + DirV8);

				bool Ok = true;
				try {
					Directory.CreateDirectory(DirV8);
				}
				catch {
					Ok = false;
				}

				if (!Ok) {
					MessageManager.Add(MessageLevel.Error, "Could not create the directory: " + DirV8 + ". Skipping this directory and its subdirectories.");
					return DirectoryRecursorDirective.SkipRestOfDirectory;		// Skip the sub-directories
				}
			}
			else {
				MessageManager.Add(MessageLevel.Info, "Processing directory: " + DirV8);
			}

			DirectoryProcessor.ProcessV7Directory(DirV7, DirV8, obj);

			if (CancelRequested) {
				return DirectoryRecursorDirective.Stop;
			}
			else {
				return DirectoryRecursorDirective.Continue;
			}
		}

		static public void ReportingCallback(string Message) {
			MessageManager.Add(MessageLevel.Error, Message);
		}

		/// <summary>
		/// Determines if the given path is in one of the Version 7 Project directories which this importer has been asked to import from.
		/// </summary>
		public bool IsInV7Directories(string path) {
			String fullPath = Path.GetFullPath(path);
			// Whole folder names are compared, so "C:\ab\x" is not in "C:\a".
			String dirV7 = _topLevelDirV7.FullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (fullPath.StartsWith(dirV7, StringComparison.OrdinalIgnoreCase)) return true;
			return false;
		}

		/// <summary>
		/// Works out the mapping between a Version 7 directory and the corresponding Version 8 directory.
		/// </summary>
		public string V8DirFromV7Dir(string DirV7) {
			string relativeDir = DirV7.Substring(_topLevelDirV7.FullPath.Length);
			return _topLevelDirV8 + relativeDir;
		}
	}
}
