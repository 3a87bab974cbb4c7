/*
 * Chooses how each Feature in the tree is drawn. A feature whose Selector compares equal to
 * "Radio" gets RadioButtonTemplate, and any other feature gets CheckBoxTemplate. Both templates
 * are set through the two properties, and one that was never assigned is returned as null.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Setup.UX.FeatureTree;

namespace Prism.Setup.UX.Selector
{
    public class FeatureDataTemplateSelector : DataTemplateSelector
    {
        private DataTemplate checkBoxTemplate;
        private DataTemplate radioButtonTemplate;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            Feature feature = item as Feature;
            if (feature.Selector.CompareTo("Radio") == 0)
                return radioButtonTemplate;
            else
                return CheckBoxTemplate;
        }

        public DataTemplate CheckBoxTemplate
        {
            get { return checkBoxTemplate; }
            set { checkBoxTemplate = value; }
        }

        public DataTemplate RadioButtonTemplate
        {
            get { return radioButtonTemplate; }
            set { radioButtonTemplate = value; }
        }
    }
}
