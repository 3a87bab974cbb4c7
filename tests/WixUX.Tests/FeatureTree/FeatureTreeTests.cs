/*
 * Checks the embedded feature tree: which features it selects by default, how switching a pair of
 * features changes the list of component checks, and that a selection survives an XML round trip.
 * Every test starts from a freshly deserialized copy, so changes made in one test don't reach the
 * others.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Prism.Setup.UX;
using Xunit;
using Tree = Prism.Setup.UX.FeatureTree.FeatureTree;

namespace WixUX.Tests.FeatureTree
{
    public class FeatureTreeTests
    {
        /// <summary>
        /// The embedded default tree, read as InstallationViewModel.Deserialize reads it.
        /// </summary>
        private static Tree Embedded()
        {
            using (var stream = typeof(WixUx).Assembly.GetManifestResourceStream("Prism.Setup.UX.FeatureTree.featureTree.xml"))
            {
                return (Tree)new XmlSerializer(typeof(Tree)).Deserialize(stream);
            }
        }

        private static string[] Checks(Tree tree)
        {
            // Returns the names of the checks of the selected features, in the order the tree
            // yields them. The tests compare whole arrays, so order matters.
            return tree.SelectedFeatureTests().Select(t => t.ClassName).ToArray();
        }

        [Fact]
        public void EmbeddedTreeSelectsTheServerAndIisWithTheirChecks()
        {
            var tree = Embedded();

            Assert.True(tree.IsFeatureSelected("ProductFeature"));
            Assert.True(tree.IsFeatureSelected("PrismServerFeature"));
            Assert.False(tree.IsFeatureSelected("PrismServerBDFeature"));
            // An unknown id must read as not selected rather than throw.
            Assert.False(tree.IsFeatureSelected("NoSuchFeature"));
            // No feature in any group of any installation type may carry the BI Studio feature's
            // id.
            Assert.DoesNotContain(tree.InstallationTypes.SelectMany(t => t.Groups).SelectMany(g => g.Features), f => f.Id.Contains("PrismBIStudio_Feature"));
            Assert.Equal(new[] { "TestPrismOxygen", "TestRepository", "TestJVMContainer", "TestPrismWebConnection", "TestGenralConfigurationWeb" }, Checks(tree));
        }

        [Fact]
        public void PairFlipsBothWaysAndTheChecksFollow()
        {
            var tree = Embedded();

            // The -bigdata switch, then the IIS Express command.
            tree.SetFeatureSelected("PrismServerBDFeature", true);
            tree.SetFeatureSelected("PrismServerFeature", false);
            tree.SetFeatureSelected("IIsExpressFeature", true);
            tree.SetFeatureSelected("IIsFeature", false);
            Assert.True(tree.IsFeatureSelected("PrismServerBDFeature"));
            Assert.False(tree.IsFeatureSelected("PrismServerFeature"));
            // With the big-data server and IIS Express chosen, the shared checks stay and the two
            // web checks switch to their Express variants.
            Assert.Equal(new[] { "TestPrismOxygen", "TestRepository", "TestJVMContainer", "TestPrismWebExpressConnection", "TestGenralConfigurationWebExpress" }, Checks(tree));

            // Switching back must reverse both flags.
            tree.SetFeatureSelected("PrismServerBDFeature", false);
            tree.SetFeatureSelected("PrismServerFeature", true);
            Assert.False(tree.IsFeatureSelected("PrismServerBDFeature"));
            Assert.True(tree.IsFeatureSelected("PrismServerFeature"));
        }

        [Fact]
        public void SavedSelectionIsReadBack()
        {
            var tree = Embedded();
            tree.SetFeatureSelected("PrismServerBDFeature", true);
            tree.SetFeatureSelected("PrismServerFeature", false);
            tree.SetFeatureSelected("PrismWebFeature", false);

            var serializer = new XmlSerializer(typeof(Tree));
            var saved = new StringWriter();
            serializer.Serialize(saved, tree);
            // Writes the changed tree to XML text and reads it into a new tree, as a saved
            // selection would be restored.
            var read = (Tree)serializer.Deserialize(new StringReader(saved.ToString()));

            Assert.True(read.IsFeatureSelected("PrismServerBDFeature"));
            Assert.False(read.IsFeatureSelected("PrismServerFeature"));
            Assert.False(read.IsFeatureSelected("PrismWebFeature"));
            Assert.Equal(Checks(tree), Checks(read));
            // Besides the selection, the retry count of the first selected check must read back as
            // 3.
            Assert.Equal(3, read.SelectedFeatureTests().First().MaxRetryCount);
        }
    }
}
