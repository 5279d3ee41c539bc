namespace BRANELOR.Analytics.Properties
{
	
	
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
	    public Settings()
	    {
	    }
	    
    	private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
	    
		public static Settings Default {
			get {
				return defaultInstance;
			}
		}
		
		[global::System.Configuration.DefaultSettingValueAttribute("CrashReports")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public string Crash_Report_Dir {
			get {
				return ((string)(this["Crash_Report_Dir"]));
			}
			set {
				this["Crash_Report_Dir"] = value;
			}
		}
		
		[global::System.Configuration.DefaultSettingValueAttribute("CrashReports\\CrashReports.cfg")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public string Crash_Report_Config {
			get {
				return ((string)(this["Crash_Report_Config"]));
			}
			set {
				this["Crash_Report_Config"] = value;
			}
		}

		[global::System.Configuration.DefaultSettingValueAttribute("CrashReports\\CrashReportsLog.txt")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public string Crash_Stats {
			get {
				return ((string)(this["Crash_Stats"]));
			}
			set {
				this["Crash_Stats"] = value;
			}
		}

		[global::System.Configuration.DefaultSettingValueAttribute("UsageStats\\UsageStats.cfg")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public string Usage_Stats_Config {
			get {
				return ((string)(this["Usage_Stats_Config"]));
			}
			set {
				this["Usage_Stats_Config"] = value;
			}
		}
		
		[global::System.Configuration.DefaultSettingValueAttribute("UsageStats\\Reports")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public string Usage_Stats_Dir {
			get {
				return ((string)(this["Usage_Stats_Dir"]));
			}
			set {
				this["Usage_Stats_Dir"] = value;
			}
		}
		
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public bool GenerateCrashReports {
			get {
				return ((bool)(this["GenerateCrashReports"]));
			}
			set {
				this["GenerateCrashReports"] = value;
			}
		}
		
		[global::System.Configuration.DefaultSettingValueAttribute("\\\\reportserver.example\\REPORTING")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public string Reporting_Server_Root {
			get {
				return ((string)(this["Reporting_Server_Root"]));
			}
			set {
				this["Reporting_Server_Root"] = value;
			}
		}
		
		[global::System.Configuration.DefaultSettingValueAttribute("5242880")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public int Max_Report_Size {
			get {
				return ((int)(this["Max_Report_Size"]));
			}
			set {
				this["Max_Report_Size"] = value;
			}
		}

		[global::System.Configuration.DefaultSettingValueAttribute("30000")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public int Report_Timeout {
			get {
				return ((int)(this["Report_Timeout"]));
			}
			set {
				this["Report_Timeout"] = value;
			}
		}

		[global::System.Configuration.DefaultSettingValueAttribute("[Press Ctrl+V to paste the error report here]")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public string Report_EMail_Body {
			get {
				return ((string)(this["Report_EMail_Body"]));
			}
			set {
				this["Report_EMail_Body"] = value;
			}
		}
    }
}
