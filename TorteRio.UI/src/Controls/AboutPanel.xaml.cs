/*
 * Backs a panel whose copy buttons put a version string on the clipboard and whose hyperlinks open
 * outside the app. Each copy handler reads the text of a named run from the XAML and formats it
 * with a bindable format string. It then hands the text, the clicked button and this instance's
 * feedback set to CopyFeedbackHelper. Link navigation first calls a SuppressNextDeactivate method
 * on the hosting window through reflection, if one exists, and then starts the URI through the
 * shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace TorteRio.UI.Controls;

/// <summary>
/// Reusable content panel that renders the About screen: client + DCV SDK
/// versions (each with a copy-to-clipboard button) and a set of clickable
/// links.
///
/// Owns the per-instance state for inline Copy feedback (no shared statics)
/// and the external-URL navigation helper. Exposes the tooltip and copy
/// format strings as dependency properties so the host can bind them.
/// </summary>
public partial class AboutPanel : UserControl
{
    public static readonly DependencyProperty CopyToClipboardTooltipProperty =
        DependencyProperty.Register(
            nameof(CopyToClipboardTooltip),
            typeof(string),
            typeof(AboutPanel),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// The empty default makes FormatCopyText copy the bare version; otherwise this is a composite
    /// format with the version as {0}, so "Client {0}" with "1.2" copies "Client 1.2".
    /// </summary>
    public static readonly DependencyProperty ClientVersionCopyFormatProperty =
        DependencyProperty.Register(
            nameof(ClientVersionCopyFormat),
            typeof(string),
            typeof(AboutPanel),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty DcvSdkVersionCopyFormatProperty =
        DependencyProperty.Register(
            nameof(DcvSdkVersionCopyFormat),
            typeof(string),
            typeof(AboutPanel),
            new PropertyMetadata(string.Empty));

    public string CopyToClipboardTooltip
    {
        get => (string)GetValue(CopyToClipboardTooltipProperty);
        set => SetValue(CopyToClipboardTooltipProperty, value);
    }

    public string ClientVersionCopyFormat
    {
        get => (string)GetValue(ClientVersionCopyFormatProperty);
        set => SetValue(ClientVersionCopyFormatProperty, value);
    }

    public string DcvSdkVersionCopyFormat
    {
        get => (string)GetValue(DcvSdkVersionCopyFormatProperty);
        set => SetValue(DcvSdkVersionCopyFormatProperty, value);
    }

    /// <summary>
    /// Per-instance set of buttons currently showing copy feedback, passed to CopyFeedbackHelper on
    /// every copy so that two panels never share this state.
    /// </summary>
    private readonly HashSet<Button> _feedbackActiveButtons = [];

    public AboutPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A null or empty format returns the version unchanged. A format that refers to {1} or has
    /// unbalanced braces makes string.Format throw FormatException, which is not caught here.
    /// </summary>
    private static string FormatCopyText(string format, string version)
        => string.IsNullOrEmpty(format) ? version : string.Format(System.Globalization.CultureInfo.CurrentCulture, format, version);

    private void CopyClientVersion_Click(object sender, RoutedEventArgs e)
    {
        // The null-conditional covers a run that has not been created; null or empty text skips
        // the copy and shows no feedback.
        var text = ClientVersionRun?.Text;
        // sender is cast with "as", so a non-Button sender reaches the helper as null rather than
        // throwing.
        if (!string.IsNullOrEmpty(text))
            CopyToClipboardWithFeedback(sender as Button, FormatCopyText(ClientVersionCopyFormat, text));
    }

    private void CopyDcvVersion_Click(object sender, RoutedEventArgs e)
    {
        var text = DcvVersionRun?.Text;
        if (!string.IsNullOrEmpty(text))
            CopyToClipboardWithFeedback(sender as Button, FormatCopyText(DcvSdkVersionCopyFormat, text));
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        var parentWindow = Window.GetWindow(this);
        // Looks up a public or non-public instance method by name on the window's runtime type;
        // when there is no window or no such method, the invoke below is skipped.
        var suppressMethod = parentWindow?.GetType()
            .GetMethod("SuppressNextDeactivate",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Invoked with no arguments, so the method must be parameterless, and it runs before the
        // external process starts.
        suppressMethod?.Invoke(parentWindow, null);

        // UseShellExecute lets the shell open the URI with its registered handler, since a URI is
        // not an executable; AbsoluteUri throws InvalidOperationException for a relative URI.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        // Marking the event handled keeps the hyperlink's own navigation from also running.
        e.Handled = true;
    }

    private void CopyToClipboardWithFeedback(Button? btn, string text)
    {
        CopyFeedbackHelper.CopyWithFeedback(btn, text, _feedbackActiveButtons);
    }
}
