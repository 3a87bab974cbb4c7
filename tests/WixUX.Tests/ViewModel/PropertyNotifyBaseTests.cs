/*
 * Tests change notification in the view models: which names one setter raises, in what order, and
 * that setting an unchanged value raises nothing.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Prism.Setup.UX.ViewModel;
using Xunit;

namespace WixUX.Tests.ViewModel
{
    public class PropertyNotifyBaseTests
    {
        [Fact]
        public void IsLoadedRaisesEveryNameOnceAndNothingForTheSameValue()
        {
            var vm = new WelcomeScreenViewModel();
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            vm.IsLoaded = true;
            // The setter raises its own name first, then four other names, in this order.
            Assert.Equal(new[] { "IsLoaded", "HasLicense", "IsNamed", "Name", "NotHasLicense" }, raised);

            raised.Clear();
            vm.IsLoaded = true;
            Assert.Empty(raised);
        }

        [Fact]
        public void NoNameRaisesTheCallingPropertyAndSeveralNamesRaiseEach()
        {
            // The constructor needs WPF; the setters under test don't.
            var vm = (InstallationViewModel)RuntimeHelpers.GetUninitializedObject(typeof(InstallationViewModel));
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            vm.PerformMigration = true;
            vm.IsConnectvityError = true;
            // PerformMigration raises only its own name, while IsConnectvityError raises its own
            // name and one more.
            Assert.Equal(new[] { "PerformMigration", "IsConnectvityError", "IsConnectvityErrorIsWebIISSupported" }, raised);
        }
    }
}
