namespace BRANELOR.Cyrarex.ProjectImporter.Relationships {
	using System.Linq;
	using System.Xml.Serialization;

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.example/2009/schemas/GuiKeywordReleationships")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.example/2009/schemas/GuiKeywordReleationships", IsNullable=false)]
	public class GuiKeywordRelationships {
		static private GuiKeywordRelationships _relationships;

		private GuiFile[] guiFileField;

		static GuiKeywordRelationships() {
			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			using (System.IO.Stream strm = asm.GetManifestResourceStream("BRANELOR.Cyrarex.ProjectImporter.GUIKeywordRelationships.GUIKeywordRelationships.xml"))
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(strm)) {
				System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(GuiKeywordRelationships));
				_relationships = (GuiKeywordRelationships)ser.Deserialize(reader);
			}
		}

		static public FileType GetFileType(string FileName) {
			BRANELOR.Cyrarex.Util.FileHelper FH = new BRANELOR.Cyrarex.Util.FileHelper(FileName);

			FileType result = new FileType();
			result.FileHelper = FH;

			foreach (GuiFile GF in _relationships.GuiFile) {

				if (FH.ExtensionEquals(GF.Extension)) {
					result.Module = GF.Module;
					result.GuiFile = true;
					return result;
				}

				foreach (KeywordFile KF in GF.KeywordFiles) {
					if (KF.IsDefinitive && FH.ExtensionEquals(KF.Extension)) {
						result.Module = GF.Module;
						result.GuiFile = false;
						result.IsDefinitive = KF.IsDefinitive;
						return result;
					}
				}
			}

			return null;
		}

		static public string GetDefinitiveExtension(string guiExtension) {
			string result = null;

			foreach (GuiFile gf in _relationships.GuiFile) {
				if (gf.Extension == guiExtension) {
					KeywordFile kf = gf.KeywordFiles.Where(_ => _.IsDefinitive).FirstOrDefault();

					if (kf != null) {
						result = kf.Extension;
						break;
					}
				}
			}

			return result;
		}

		static public System.Collections.Generic.List<string> GetAssociatedKeyExtensions(string moduleName) {
			System.Collections.Generic.List<string> exts = new System.Collections.Generic.List<string>();

			GuiFile theGuiFile = _relationships.GuiFile.Where(_ => _.Module.Equals(moduleName, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

			if (theGuiFile == null) {
				return null;
			}

			foreach (KeywordFile keyFile in theGuiFile.KeywordFiles) {
				if (!keyFile.IsDefinitive) {
					exts.Add(keyFile.Extension);
				}
			}

			return exts;
		}

		static public string GetDefKeyFileName(FileType guiFile) {
			if (guiFile == null || !guiFile.GuiFile) {
				throw new System.ArgumentException("guiFile");
			}

			GuiFile theGuiFile = _relationships.GuiFile.Where(_ => _.Module.Equals(guiFile.Module, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

			if (theGuiFile == null) {
				return null;	// Unknown module
			}
			
			// Find the (first) definitive keyword extension
			KeywordFile kFile = theGuiFile.KeywordFiles.Where(_ => _.IsDefinitive).FirstOrDefault();

			if (kFile == null) {
				return null;
			}

			return System.IO.Path.ChangeExtension(guiFile.FileHelper.FullPath, kFile.Extension);
		}

		static public BRANELOR.Cyrarex.ProjectImporter.KeywordFile GetAppropriateKeywordFile(FileType FileType, Importer importer) {
			GuiFile theGuiFile = _relationships.GuiFile.Where(_ => _.Module.Equals(FileType.Module, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

			if (theGuiFile == null) {
				return null;
			}

			System.Type T = System.Type.GetType(theGuiFile.Class);

			if (T == null) {
				return null;
			}

			System.Reflection.ConstructorInfo ci = T.GetConstructor(new System.Type[] { typeof(FileType), typeof(Importer) });
			
			if (ci == null) {
				return null;
			}

			return (BRANELOR.Cyrarex.ProjectImporter.KeywordFile)ci.Invoke(new object[] {FileType, importer});
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("GuiFile")]
		public GuiFile[] GuiFile {
			get {
				return this.guiFileField;
			}
			set {
				this.guiFileField = value;
			}
		}
	}
}
