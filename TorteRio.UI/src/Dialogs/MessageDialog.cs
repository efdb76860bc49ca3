using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace TorteRio.UI.Dialogs;

/// <summary>
/// Convenience helper for showing a themed info / error dialog as a
/// child window owned by the supplied <paramref name="owner"/>. The
/// returned task completes once the user closes the dialog.
/// </summary>
public static class MessageDialog
{
    /// <summary>
    /// Shows a modal-style child message window anchored to
    /// <paramref name="owner"/>.
    /// </summary>
    public static Task ShowAsync(
        Window owner,
        string title,
        string message,
        DialogKind kind = DialogKind.Info,
        string okText = "")
    {
        // The task carries no result value; it only signals that the dialog window has closed.
        var tcs = new TaskCompletionSource<object?>();

        var dispatcher = owner?.Dispatcher
                         ?? System.Windows.Application.Current?.Dispatcher
                         ?? Dispatcher.CurrentDispatcher;

        // BeginInvoke queues the dialog instead of running it inline, so the task is returned
        // before ShowDialog blocks its nested message loop.
        dispatcher.BeginInvoke(new System.Action(() =>
        {
            var window = new FluentDialogWindow
            {
                Owner = owner
            };
            window.Configure(title, message, kind, string.IsNullOrEmpty(okText) ? "OK" : okText);
            window.ShowDialog();
            // Runs only after ShowDialog returns, so awaiting callers resume once the user closes
            // the window.
            tcs.SetResult(null);
        }));

        return tcs.Task;
    }
}
