/*
 * One installation type of the feature tree, holding its feature groups; the list starts empty.
 */
using System.Collections.ObjectModel;

namespace Prism.Setup.UX.FeatureTree
{
    public class InstallationType
    {
        public InstallationType()
        {
            Groups = new ObservableCollection<FeatureGroup>();
        }

        public ObservableCollection<FeatureGroup> Groups { get; set; }
    }
}
