/*
 * One-way markup binding to a localized string by name, showing the name itself if the lookup
 * yields nothing.
 */
using System.Windows.Data;
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Windows.Infrastructure
{
    /// <summary>
    ///     Exposes LocalizedStrings more simply from XAML.
    /// </summary>
    internal class LocExtension : Binding
    {
        /// <summary>
        /// No Source or Path is set here, so the fixed fallback text is shown.
        /// </summary>
        public LocExtension()
        {
            Mode = BindingMode.OneWay;
            FallbackValue = "DesignTimeValue";
        }

        /// <summary>
        /// A name such as Title becomes the indexer path "[Title]" on LocalizationManager.
        /// </summary>
        public LocExtension(string name) : base("[" + name + "]")
        {
            Mode = BindingMode.OneWay;
            Source = LocalizedStrings.LocalizationManager;
            FallbackValue = name;
        }
    }
}
