using System;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls
{
    /// <summary>
    /// Event payload passed to <see cref="ApertureFormControl.SubmitFailed"/> when the user-supplied
    /// <see cref="ApertureFormControl.OnSubmit"/> handler throws or returns <c>false</c>. The
    /// control does not log directly; the host owns the logger and decides
    /// when (and whether) to record this event.
    /// </summary>
    public sealed class ApertureSubmitFailedEventArgs : EventArgs
    {
        /// <summary>
        /// The exception thrown by the handler, or <c>null</c> when the handler returned
        /// <c>false</c> without throwing.
        /// </summary>
        public Exception? Error { get; }

        /// <summary>
        /// Free-text summary of what went wrong, suitable for storing in telemetry attributes.
        /// </summary>
        public string Reason { get; }

        /// <summary>
        /// Error is null for validation failures, a missing handler, and a false result; only the
        /// exception path fills it.
        /// </summary>
        public ApertureSubmitFailedEventArgs(Exception? error, string reason)
        {
            Error = error;
            Reason = reason;
        }
    }
}
