using System.Windows;

namespace TorteRio.UI.Dialogs;

/// <summary>
/// Shows a Fluent-styled confirmation dialog driven by the triple-button pattern.
/// </summary>
public static class ConfirmDialog
{
    /// <summary>
    /// Displays the dialog as a modal window owned by <paramref name="owner"/>.
    /// <para>Pass the Primary and Secondary button labels; leave <paramref name="cancelText"/> blank to hide the Cancel button.</para>
    /// </summary>
    public static Task<DialogOutcome> ShowAsync(
        Window? owner,
        string title,
        string message,
        string primaryText,
        string secondaryText,
        string? cancelText = null,
        DialogKind kind = DialogKind.Info)
    {
        var tcs = new TaskCompletionSource<DialogOutcome>();
        // Falls back from the owner to the application dispatcher, then to the calling thread's
        // own, so the dialog runs on a UI thread where one exists.
        var dispatcher = owner?.Dispatcher
            ?? Application.Current?.Dispatcher
            ?? System.Windows.Threading.Dispatcher.CurrentDispatcher;

        // The dialog is queued rather than shown inline, so the returned task finishes only after
        // the modal loop ends.
        dispatcher.BeginInvoke(() =>
        {
            var dialog = new FluentDialogWindow
            {
                Owner = owner,
            };
            dialog.Configure(title, message, kind, primaryText, secondaryText, cancelText);
            dialog.ShowDialog();
            // If construction or ShowDialog throws, the result is never set and the task never
            // completes.
            tcs.SetResult(dialog.Outcome);
        });

        return tcs.Task;
    }
}
