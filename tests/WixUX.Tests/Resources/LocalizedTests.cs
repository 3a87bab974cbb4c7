/*
 * Guards the localized resource classes. Every string property must resolve to text, and each text
 * that callers format must hold exactly the format items they pass. Classes are looked up by name
 * with throwOnError set, so a renamed class fails the test instead of being skipped.
 */
using System;
using System.Linq;
using System.Reflection;
using Localized = Prism.Setup.UX.Resources.Localized;
using Xunit;

namespace WixUX.Tests.Resources
{
    public class LocalizedTests
    {
        [Fact]
        public void EveryStringOfEveryResourceClassHasAnEntry()
        {
            var names = new[] { "Bar", "Brand", "Checking", "Completed", "Custom", "Failed", "Installing", "License", "Process", "Repair", "Upgrade", "Validation", "Welcome", "WelcomeScreen" };
            // A property whose resource entry is missing reads as null. Each such property is
            // collected as Class.Property so the failure message names it.
            var missing = names.Select(Resource)
                .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
                .Where(p => p.GetValue(null) == null)
                .Select(p => p.DeclaringType.Name + "." + p.Name)
                .ToList();
            Assert.Empty(missing);
        }

        [Theory]
        [InlineData("Validation", "warning_16Ram", 1)]
        [InlineData("Validation", "error_DownGradeDetected", 2)]
        [InlineData("Validation", "error_32Vaildation", 2)]
        [InlineData("Validation", "error_configurationsNotSuportedCoreMessage", 2)]
        [InlineData("Validation", "error_upgradeDisableMessage", 2)]
        [InlineData("Custom", "portToBig", 1)]
        [InlineData("Installing", "message_bytes", 2)]
        [InlineData("Installing", "message_downloading", 1)]
        [InlineData("Installing", "message_installing", 1)]
        [InlineData("Installing", "txt_linktoFull", 1)]
        [InlineData("Failed", "txt_install_error", 1)]
        [InlineData("WelcomeScreen", "txt_Xp32Warnning", 1)]
        public void TextsHoldTheFormatItemsTheirCallersFill(string resource, string name, int items)
        {
            var text = (string)Resource(resource).GetProperty(name).GetValue(null);
            // Builds placeholder values such as <value0> and <value1> for two items. string.Format
            // throws if the text uses a higher index, and the check below fails if the text leaves
            // one out.
            var values = Enumerable.Range(0, items).Select(i => (object)("<value" + i + ">")).ToArray();

            var formatted = string.Format(text, values);

            Assert.All(values, v => Assert.Contains((string)v, formatted));
        }

        private static Type Resource(string name)
        {
            return typeof(Localized.Brand).Assembly.GetType("Prism.Setup.UX.Resources.Localized." + name, true);
        }
    }
}
