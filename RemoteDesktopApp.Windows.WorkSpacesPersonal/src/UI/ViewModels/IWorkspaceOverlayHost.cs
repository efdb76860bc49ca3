namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// Overlay state-transition functions for the Springboard overlay host.
/// </summary>
public interface IWorkspaceOverlayHost
{
    /// <summary>
    /// Switches which overlay is shown; CloseOverlay hides it.
    /// </summary>
    void ShowAddWorkspace();
    void ShowWorkspaceSelector(bool openedForPolicyResolution = false);
    void CloseOverlay();
}
