using System.Xml.Serialization;

namespace BRANELOR.Cyrarex.ProjectImporter.Relationships
{


	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.example/2009/schemas/GuiKeywordReleationships")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.example/2009/schemas/GuiKeywordReleationships", IsNullable = false)]
	public partial class KeywordFile {

		private string extensionField;

		private bool isDefinitiveField;

		public KeywordFile() {
			this.isDefinitiveField = false;
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Extension {
			get {
				return this.extensionField;
			}
			set {
				this.extensionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool IsDefinitive {
			get {
				return this.isDefinitiveField;
			}
			set {
				this.isDefinitiveField = value;
			}
		}
	}
}

namespace BRANELOR.Cyrarex.ProjectImporter.Relationships
{

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.example/2009/schemas/GuiKeywordReleationships")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.example/2009/schemas/GuiKeywordReleationships", IsNullable = false)]
	public partial class KeywordFiles {

		private KeywordFile[] keywordFileField;

		public KeywordFiles()
		{
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("KeywordFile")]
		public KeywordFile[] KeywordFile {
			get {
				return this.keywordFileField;
			}
			set {
				this.keywordFileField = value;
			}
		}
	}
}

namespace BRANELOR.Cyrarex.ProjectImporter.Relationships
{


	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.example/2009/schemas/GuiKeywordReleationships")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.example/2009/schemas/GuiKeywordReleationships", IsNullable = false)]
	public partial class GuiFile {

		private KeywordFile[] keywordFilesField;

		private string extensionField;

		private string moduleField;

		private string classField;

		/// <remarks/>
		[System.Xml.Serialization.XmlArrayItemAttribute("KeywordFile", IsNullable = false)]
		public KeywordFile[] KeywordFiles {
			get {
				return this.keywordFilesField;
			}
			set {
				this.keywordFilesField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Extension {
			get {
				return this.extensionField;
			}
			set {
				this.extensionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Module {
			get {
				return this.moduleField;
			}
			set {
				this.moduleField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Class {
			get {
				return this.classField;
			}
			set {
				this.classField = value;
			}
		}
	}
}
