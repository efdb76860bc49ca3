using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace TorteRio.UI.Controls;

/// <summary>
/// Shared helpers for the copy-button flash behavior.
/// </summary>
internal static class CopyFeedbackHelper
{
    internal const int FeedbackDurationMs = 1500;

    /// <summary>
    /// Sets the clipboard text and briefly flashes a checkmark inside the given button.
    /// The button's original content is restored automatically after the flash duration.
    /// </summary>
    /// <param name="btn">The button to flash with a checkmark.</param>
    /// <param name="text">The text to copy to the clipboard.</param>
    /// <param name="activeButtons">
    /// A set tracking buttons currently in flash state. When <paramref name="btn"/> is already in the set,
    /// the flash is skipped (but the copy still happens).
    /// </param>
    /// <returns>
    /// <c>true</c> when the text was copied to the clipboard,
    /// <c>false</c> when there was nothing to copy or the clipboard write failed.
    /// </returns>
    public static bool CopyWithFeedback(
        Button? btn,
        string? text,
        HashSet<Button> activeButtons)
    {
        // Null or empty text is neither copied nor flashed.
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        try
        {
            // Clipboard access can throw, for example while another process holds the clipboard.
            // Any failure is reported as false instead of propagating.
            Clipboard.SetText(text);
        }
        catch (Exception)
        {
            return false;
        }

        // The copy has already succeeded at this point. The button only controls the visual flash.
        if (btn is null)
        {
            return true;
        }

        // A repeat click during a flash copies again but does not restart the flash. Restarting
        // would capture the checkmark as the content to restore.
        if (activeButtons.Contains(btn))
        {
            return true;
        }

        activeButtons.Add(btn);

        // The content is captured before it is replaced, so the timer restores the button's real
        // content.
        var originalContent = btn.Content;
        btn.Content = CreateCheckmarkPath();

        var timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(FeedbackDurationMs)
        };

        // The timer is one-shot. It stops itself on the first tick, and removing the button from
        // the set allows the next flash.
        timer.Tick += (s, _) =>
        {
            btn.Content = originalContent;

            activeButtons.Remove(btn);

            timer.Stop();
        };

        timer.Start();

        return true;
    }

    public static Path CreateCheckmarkPath()
    {
        // A new Path is built on every call because a WPF element can belong to only one parent at
        // a time.
        return new Path
        {
            Data = Geometry.Parse("M1,5 L4,8 L9,2"),
            Stroke = new SolidColorBrush(Color.FromRgb(0x0E, 0x70, 0x0E)),
            StrokeThickness = 1.5,
            Width = 10,
            Height = 10,
            Stretch = Stretch.Uniform
        };
    }
}
