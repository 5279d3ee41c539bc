using System.Reflection;
using System.Resources;

// General Information about an assembly is controlled through the following set of attributes.
// Change these attribute values to modify the information associated with an assembly.
[assembly: AssemblyTitle("Cyrarex Project Importer" + VersionClass.Trademark)]
[assembly: AssemblyDescription(VersionClass.Product)]
[assembly: AssemblyConfiguration(VersionClass.Configuration)]
[assembly: AssemblyCompany(VersionClass.Company)]
[assembly: AssemblyProduct(VersionClass.Product + VersionClass.Trademark)]
[assembly: AssemblyCopyright(VersionClass.Copyright)]
[assembly: AssemblyTrademark(VersionClass.Trademark)]
[assembly: AssemblyCulture("")]
[assembly: NeutralResourcesLanguage("en-IE", UltimateResourceFallbackLocation.MainAssembly)]

// Assembly Verion Information
[assembly: AssemblyVersion(VersionClass.FullVersion)]
