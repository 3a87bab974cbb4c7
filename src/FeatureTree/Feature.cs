using System.Collections.Generic;
using System.Xml.Serialization;
using Prism.Setup.UX.ViewModel.Mvvm;

namespace Prism.Setup.UX.FeatureTree
{
    /// <summary>
    /// An MSI feature of the bundle, as the user chooses it.
    /// </summary>
    public class Feature : PropertyNotifyBase
    {
        private bool _selected;

        public Feature()
        {
            Tests = new List<Test>();
        }

        /// <summary>
        /// The MSI feature id.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public bool Selected
        {
            get { return _selected; }
            set { UpdateOnChangeAndRaise(ref _selected, value); }
        }

        /// <summary>
        /// "Radio" for one of a pair that excludes the other, anything else for a check box.
        /// </summary>
        [XmlAttribute]
        public string Selector { get; set; }

        /// <summary>
        /// The component checks run after this feature is installed.
        /// </summary>
        public List<Test> Tests { get; set; }
    }
}
