using System;
using System.Data.SQLite;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Security.AccessControl;

namespace BRANELOR.Analytics
{
	/// <summary>
	/// Static class containing methods and variables for metrics reporting.
	/// </summary>
	public static class RuntimePerformanceReporting
	{
		/// <summary>
		/// Reads the switch and database path from the registry once per process. If recording is
		/// enabled but no path is stored, the switch is written back as off. The flag only drops to
		/// false if that write succeeds.
		/// </summary>
		static RuntimePerformanceReporting()
		{
			regKeyPath = String.Format("SOFTWARE\\{0}", "Analytics\\PerformanceReporting");

			// A named mutex is shared across processes, so it serializes registry access between
			// running instances.
			regMutex = new Mutex(false, "Analytics_PerformanceReporting_RegistryMutex");

			enabled = IsPerfRecordingEnabled();

			if (enabled)
			{
				DatabasePath = GetPerfDatabasePath();
				if (string.IsNullOrEmpty(DatabasePath))
				{
					IsEnabled = false;
				}
			}

			else
			{
				DatabasePath = string.Empty;
			}
		}

		#region Fields

		private static bool enabled;

		private static Mutex regMutex;

		private static String regKeyPath;

		private static string DatabasePath;

		#endregion // Fields

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether performance recording is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public static bool IsEnabled
		{
			get { return enabled; }
			// The flag changes only after the registry write succeeds. If the write fails, for
			// example without write access to the machine hive, the flag keeps its old value.
			set { if (SetPerfRecordingEnabled(value)) enabled = value; }
		}
		#endregion // Properties

		#region Methods

		/// <summary>
		/// Initializes the SQLite database at the given location.
		/// </summary>
		/// <param name="databasePath">The database path.</param>
		public static void Initialize(string databasePath)
		{
			// The path is persisted and kept even if table setup then fails. Recording is switched
			// on only when both steps succeed.
			if (TrySetPerfDatabasePath(databasePath))
			{
				DatabasePath = databasePath;
				if (EnsureDBStructure())
				{
					IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Logs analysis time.
		/// </summary>
		/// <param name="keywordFile">The keyword file.</param>
		/// <param name="preprocessorTime">The preprocessor time.</param>
		/// <param name="analysisTime">The analysis time.</param>
		public static void LogAnalysisTime(String keywordFile, Int64 preprocessorTime, Int64 analysisTime)
		{
			// Errors during open and insert are swallowed so that timing logging does not
			// interrupt the caller.
			if (!enabled)
				return;

			SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3;");
			try
			{
				dbConnection.Open();

				// Parameterized insert, so the keyword file name is stored as a value, not as SQL
				// text. Times are stored as given; no unit is enforced here.
				String sqlCommand = "insert into pm_analysis (keyword_file, pp_time, analysis_time) values (@keywordFile, @ppTime, @analysisTime)";
				SQLiteCommand cmd = new SQLiteCommand(sqlCommand, dbConnection);
				cmd.Parameters.AddWithValue("@keywordFile", keywordFile);
				cmd.Parameters.AddWithValue("@ppTime", preprocessorTime);
				cmd.Parameters.AddWithValue("@analysisTime", analysisTime);
				cmd.ExecuteNonQuery();
			}
			catch { }
			finally
			{
				dbConnection.Close();
			}
		}

		/// <summary>
		/// Ensures the existence and the structure of the DB.
		/// </summary>
		private static Boolean EnsureDBStructure()
		{
			try
			{
				// "if not exists" lets repeated initialization run against an existing database
				// without touching its data.
				if (!File.Exists(DatabasePath))
					SQLiteConnection.CreateFile(DatabasePath);

				using (SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3;"))
				{
					dbConnection.Open();

					SQLiteCommand cmd = new SQLiteCommand("create table if not exists pm_analysis (keyword_file text, pp_time integer, analysis_time integer)", dbConnection);
					cmd.ExecuteNonQuery();

					cmd = new SQLiteCommand("create table if not exists performance_statistics (name text, value integer, recorded_at datetime)", dbConnection);
					cmd.ExecuteNonQuery();

					dbConnection.Close();
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether [is performance recording enabled].
		/// </summary>
		/// <returns><c>true</c> if [is performance recording enabled]; otherwise, <c>false</c>.</returns>
		private static Boolean IsPerfRecordingEnabled()
		{
			RegistryKey key = null;
			RegistryKey pathKey = null;

			Boolean result = false;
			try
			{
				// WaitOne without a timeout waits until the mutex is free. Any exception here
				// yields false.
				if (regMutex.WaitOne() == false)
					return false;

				// RegistryView.Default follows the process bitness, so 32-bit and 64-bit builds
				// read different registry views on 64-bit Windows.
				try
				{
					// Get the base key...
					using (key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
					{
						// ... and try and open the sub key beneath it...
						if (key != null)
						{
							using (pathKey = key.OpenSubKey(regKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
							{
								// ... to see what's in it
								if (pathKey != null)
								{

									try
									{
										// Only a DWORD of 1 means on; other numbers mean off. A
										// non-integer value fails the cast and is treated as off.
										Object result_obj = pathKey.GetValue("Enabled");
										if (result_obj != null)
											result = ((Int32)result_obj) == 1;
									}
									catch { }
								}
							}
						}
					}

				}
				catch { }
				finally
				{
					if (pathKey != null)
					{
						pathKey.Close();
					}

					if (key != null)
					{
						key.Close();
					}

					// The mutex is released in finally so it is freed on every path once acquired.
					regMutex.ReleaseMutex();
				}
			}
			catch { }

			return result;
		}

		/// <summary>
		/// Sets whether the performance recording is enabled.
		/// </summary>
		/// <param name="enabled">If set to <c>true</c> [enabled].</param>
		/// <returns>True if successful, false otherwise.</returns>
		private static Boolean SetPerfRecordingEnabled(Boolean enabled)
		{
			RegistryKey key = null;
			RegistryKey pathKey = null;

			Boolean result = false;
			Int32 onOff = enabled ? 1 : 0;
			try
			{
				if (regMutex.WaitOne() == false)
					return false;

				try
				{
					// Get the base key...
					using (key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
					{
						// ... and try and open the sub key beneath it...
						if (key != null)
						{
							// CreateSubKey opens or creates the key, so the first write also
							// creates the key path.
							using (pathKey = key.CreateSubKey(regKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
							{
								// ... to store the value in it
								if (pathKey != null)
								{
									// Stored as a DWORD so it matches the Int32 cast on read.
									pathKey.SetValue("Enabled", onOff, RegistryValueKind.DWord);
									result = true;
								}
							}
						}
					}
				}
				catch { }
				finally
				{
					if (pathKey != null)
					{
						pathKey.Close();
					}

					if (key != null)
					{
						key.Close();
					}

					regMutex.ReleaseMutex();
				}
			}
			catch { }

			return result;
		}

		/// <summary>
		/// Gets the perf database path.
		/// </summary>
		/// <returns>Path of the performance database, or an empty string if not set.</returns>
		private static String GetPerfDatabasePath()
		{
			RegistryKey key = null;
			RegistryKey pathKey = null;

			String result = String.Empty;
			try
			{

				if (regMutex.WaitOne() == false)
					return result;

				try
				{
					// Get the base key...
					using (key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
					{
						// ... and try and open the sub key beneath it...
						if (key != null)
						{
							using (pathKey = key.OpenSubKey(regKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
							{
								// ... to see what's in it
								if (pathKey != null)
								{

									try
									{
										String result_obj = pathKey.GetValue("DatabasePath") as String;
										// A blank or whitespace path counts as unset, which the
										// static constructor turns into disabled.
										if (string.IsNullOrWhiteSpace(result_obj) == false)
											result = result_obj;
									}
									catch { }
								}
							}
						}
					}
				}
				catch { }
				finally
				{
					if (pathKey != null)
					{
						pathKey.Close();
					}

					if (key != null)
					{
						key.Close();
					}

					regMutex.ReleaseMutex();
				}

			}
			catch { }

			return result;
		}

		/// <summary>
		/// Sets the performance database path.
		/// </summary>
		/// <param name="path">The full path for the database.</param>
		/// <returns>True if successful, false otherwise.</returns>
		private static Boolean TrySetPerfDatabasePath(String path)
		{
			RegistryKey key = null;
			RegistryKey pathKey = null;

			Boolean result = false;
			try
			{
				if (regMutex.WaitOne() == false)
					return false;

				try
				{
					// Get the base key...
					using (key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
					{
						// ... and try and open the sub key beneath it...
						if (key != null)
						{
							using (pathKey = key.CreateSubKey(regKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
							{
								// ... to store the value in it
								if (pathKey != null)
								{
									pathKey.SetValue("DatabasePath", path, RegistryValueKind.String);
									result = true;
								}
							}
						}
					}
				}
				catch { }
				finally
				{
					if (pathKey != null)
					{
						pathKey.Close();
					}

					if (key != null)
					{
						key.Close();
					}

					regMutex.ReleaseMutex();
				}
			}
			catch { }

			return result;
		}
		#endregion // Methods
	}
}
