namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

using System.Windows.Data;

/// <summary>
/// Markup extension that produces a binding to the <see cref="LocalizationManager"/> indexer.
/// </summary>
public class LocExtension : Binding {
    public LocExtension() {
        this.Mode = BindingMode.OneWay;
        // Shown only when no key is given, where no source is set.
        this.FallbackValue = "DesignTimeValue";
    }

    public LocExtension(string key) : base($"[{key}]") {
        this.Mode = BindingMode.OneWay;
        this.Source = LocalizationManager.Instance;
        // If the binding fails, the raw key is displayed, the same as a missing translation.
        this.FallbackValue = key;
    }
}
