using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Prism.Setup.UX.FeatureTree
{
    /// <summary>
    /// The features the user can choose, by installation type and group, with the component
    /// checks that follow the installation of each.
    /// </summary>
    [XmlRoot("FeatureTree")]
    public class FeatureTree
    {
        public FeatureTree()
        {
            InstallationTypes = new ObservableCollection<InstallationType>();
        }

        public ObservableCollection<InstallationType> InstallationTypes { get; set; }

        /// <summary>
        /// Selects or clears every feature with this MSI feature id.
        /// </summary>
        public void SetFeatureSelected(string id, bool selected)
        {
            foreach (var feature in Features().Where(f => f.Id == id))
            {
                feature.Selected = selected;
            }
        }

        /// <summary>
        /// True when a feature with this MSI feature id is selected; an id the tree doesn't hold
        /// is not.
        /// </summary>
        public bool IsFeatureSelected(string id)
        {
            return Features().Any(f => f.Id == id && f.Selected);
        }

        /// <summary>
        /// The component checks of the selected features, in tree order.
        /// </summary>
        public List<Test> SelectedFeatureTests()
        {
            return Features().Where(f => f.Selected).SelectMany(f => f.Tests).ToList();
        }

        /// <summary>
        /// Every feature of the tree, in tree order.
        /// </summary>
        public IEnumerable<Feature> Features()
        {
            return InstallationTypes.SelectMany(t => t.Groups).SelectMany(g => g.Features);
        }
    }
}
