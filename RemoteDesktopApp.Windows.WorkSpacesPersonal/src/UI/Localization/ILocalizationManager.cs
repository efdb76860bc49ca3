/*
 * Looks up localized strings by key, through GetString or the indexer, for a settable Locale.
 * Property-change notification lets bindings react.
 */
using System.ComponentModel;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

public interface ILocalizationManager : INotifyPropertyChanged
{
    string Locale { get; set; }

    string GetString(string key);

    string this[string key] { get; }
}
