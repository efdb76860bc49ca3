using CommunityToolkit.Mvvm.ComponentModel;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

/// <summary>
/// Represents a tab in the settings navigation menu, pairing a localized label
/// with the ViewModel whose View should be displayed when selected.
/// </summary>
public partial class SettingsTabItem : ObservableObject
{
    /// <summary>
    /// Empty until resolved from LabelKey; the property raises change notifications so the label
    /// can be replaced, for example when the language changes.
    /// </summary>
    [ObservableProperty]
    private string _label = "";

    /// <summary>
    /// The localization key used to resolve the display label.
    /// </summary>
    public string LabelKey { get; init; } = "";

    /// <summary>
    /// Stable identifier for the navigation menu item. Not user-visible text.
    /// </summary>
    public string AutomationKey { get; init; } = "";

    /// <summary>
    /// The key for the SVG icon to display next to the label.
    /// </summary>
    public string IconKey { get; init; } = "";

    /// <summary>
    /// The ViewModel backing this tab's content.
    /// </summary>
    public ViewModelBase SectionViewModel { get; init; }
}
