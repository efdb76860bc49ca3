namespace TorteRio.UI;

/// <summary>
/// Theme preference. <see cref="Light"/> and <see cref="Dark"/> select a fixed
/// theme; <see cref="System"/> defers to the OS `AppsUseLightTheme` value.
/// </summary>
public enum AppTheme
{
    /// <summary>Always use light theme.</summary>
    Light,

    /// <summary>Always use dark theme.</summary>
    Dark,

    /// <summary>Follow the OS <c>AppsUseLightTheme</c> setting.</summary>
    System
}
