/*
 * Defines dialog outcome values and dialog kinds. None and Info are zero, so each is its enum's
 * default.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Dialogs;

public enum DialogOutcome
{
    None,
    Primary,
    Secondary,
    Cancel
}

public enum DialogKind
{
    Info,
    Warning,
    Error,
    Success,
    Destructive,
    DownloadInProgress,
    UploadInProgress
}
