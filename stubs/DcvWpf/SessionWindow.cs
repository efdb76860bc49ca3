// Stand-in for the streaming SDK's WPF library (DcvWpf): the window a session streams into.
// It renders nothing: it offers the in-session menu the host handed in, one plain button per
// command the host allows, and a full-screen toggle; closing it ends the session.
using System.Windows;
using System.Windows.Controls;

namespace DcvWpf;

public class SessionWindow : Window
{
    private readonly SessionParameters _parameters;
    private ScalingMode _scalingMode;
    private bool _closed;

    internal SessionWindow(SessionParameters parameters, Action stop)
    {
        _parameters = parameters;
        Title = parameters.SessionID;
        Width = 640;
        Height = 400;
        var menu = new WrapPanel();
        if (parameters.ServiceCommandHandler is { } commands)
        {
            Add(menu, "End session", commands.IsEndSessionAvailable, _ => commands.EndSessionAsync());
            Add(menu, "Log out", commands.IsLogOutAvailable, _ => commands.LogOutAsync());
            Add(menu, "Terminate session", commands.IsTerminateSessionAvailable, _ => commands.TerminateSessionAsync());
            foreach (var action in Enum.GetValues<WorkspaceSelfServiceAction>())
            {
                Add(menu, action.ToString(), commands.IsSelfServiceActionAllowed(action),
                    show => commands.ExecuteSelfServiceActionAsync(action, show));
            }
            Add(menu, "Settings", commands.IsSettingsAvailable, show => commands.OpenSettingsAsync(show));
            Add(menu, "Send logs", commands.IsSendLogsAvailable, show => commands.SendLogsAsync(show));
        }
        if (parameters.WorkspaceInfoPresenter is { } info)
        {
            Add(menu, "Workspace info", true, info.ShowWorkspaceInfo);
        }
        if (parameters.AboutPresenter is { } about)
        {
            Add(menu, "About", true, about.ShowAbout);
        }
        if (parameters.FeedbackPresenter is { } feedback)
        {
            Add(menu, "Feedback", true, feedback.ShowFeedback);
        }

        var fullscreen = new CheckBox { Content = "Full screen", IsChecked = parameters.Configuration.Fullscreen, Margin = new Thickness(4) };
        fullscreen.Click += (_, _) =>
        {
            parameters.Configuration.Fullscreen = fullscreen.IsChecked == true;
            ApplyFullscreen();
            parameters.ConfigurationPersistenceManager?.SaveSetting(nameof(SessionConfiguration.Fullscreen));
        };
        menu.Children.Add(fullscreen);
        Content = menu;
        ApplyFullscreen();
        Closed += (_, _) =>
        {
            _closed = true;
            stop();
        };
    }

    /// <summary>Switches the running session between scaled and native-resolution display.</summary>
    public void ApplyScalingMode(ScalingMode mode)
    {
        _scalingMode = mode;
        Dcv.Log(LogLevel.Info, "SessionWindow", null, "Scaling mode set to {0}", _scalingMode);
    }

    /// <summary>Closes the window when the session ended elsewhere; a window already closed stays so.</summary>
    internal void CloseForSessionEnd()
    {
        if (!_closed)
        {
            Close();
        }
    }

    /// <summary>A button for a command the host allows; it runs the command with this window as the dialogs' owner.</summary>
    private void Add(Panel menu, string label, bool available, Action<Action<Window>> command)
    {
        if (!available)
        {
            return;
        }
        var button = new Button { Content = label, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
        button.Click += (_, _) => command(ShowOwned);
        menu.Children.Add(button);
    }

    private void ShowOwned(Window dialog)
    {
        dialog.Owner = this;
        dialog.Show();
    }

    private void ApplyFullscreen()
    {
        var full = _parameters.Configuration.Fullscreen;
        WindowStyle = full ? WindowStyle.None : WindowStyle.SingleBorderWindow;
        WindowState = full ? WindowState.Maximized : WindowState.Normal;
    }
}
