/*
 * One group of the feature tree, serialized as Group; its features list starts empty rather than
 * null.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Prism.Setup.UX.FeatureTree
{
    [XmlType("Group")]
    public class FeatureGroup
    {
        public FeatureGroup()
        {
            Features = new ObservableCollection<Feature>();
        }

        public ObservableCollection<Feature> Features { get; set; }
    }
}
