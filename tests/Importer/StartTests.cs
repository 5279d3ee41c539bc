/*
 * Checks that the importer's compiled WPF resources hold the startup window, by opening the
 * assembly's g.resources stream and searching its keys.
 */
using System.Collections;
using System.Linq;
using System.Resources;
using BRANELOR.Cyrarex.ProjectImporter;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Importer
{
    public class StartTests
    {
        [Fact]
        public void CompiledPagesHoldTheWindowThatAppXamlStartsWith()
        {
            // App.xaml's StartupUri="Window1.xaml" is resolved from the program's root.
            var exe = typeof(KeywordFile).Assembly;
            using (var reader = new ResourceReader(exe.GetManifestResourceStream("BRANELOR.Cyrarex.ProjectImporter.g.resources")))
            {
                // The expected key is the lowercase .baml form of the window's page.
                Assert.Contains("window1.baml", reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
            }
        }
    }
}
