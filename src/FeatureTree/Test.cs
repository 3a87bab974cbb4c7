using System;
using System.Xml.Serialization;
using Prism.Setup.UX.FeatureTree.Tests;

namespace Prism.Setup.UX.FeatureTree
{
    /// <summary>
    /// A component check of the tree: runs the check class named ClassName.
    /// </summary>
    public class Test
    {
        /// <summary>
        /// A class in Prism.Setup.UX.FeatureTree.Tests, derived from TestBase.
        /// </summary>
        [XmlAttribute]
        public string ClassName { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>
        /// How many runs the check gets before it is given up.
        /// </summary>
        [XmlAttribute]
        public int MaxRetryCount { get; set; }

        /// <summary>
        /// Seconds to wait after a failed run.
        /// </summary>
        [XmlAttribute]
        public int RetryWaitTime { get; set; }

        [XmlIgnore]
        public int RetryCount { get; set; }

        [XmlIgnore]
        public string ErrorMessage { get; set; }

        [XmlIgnore]
        public string TrackingErrorMessage { get; set; }

        /// <summary>
        /// Runs the check and calls done with its result.
        /// </summary>
        public void Execute(Action<bool> done)
        {
            bool passed;
            try
            {
                var type = typeof(TestBase).Assembly.GetType(typeof(TestBase).Namespace + "." + ClassName, true);
                var check = (TestBase)Activator.CreateInstance(type);
                passed = check.Execute();
                ErrorMessage = check.ErrorMessage;
                TrackingErrorMessage = check.TrackingErrorMessage;
            }
            catch (Exception e)
            {
                passed = false;
                ErrorMessage = TrackingErrorMessage = string.Format("{0} could not run: {1}", ClassName, e.Message);
            }
            done(passed);
        }
    }
}
