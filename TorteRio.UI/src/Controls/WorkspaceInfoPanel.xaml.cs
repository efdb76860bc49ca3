/*
 * Backs a workspace info panel. It has copy buttons for the registration code, workspace id,
 * client device id and session lines, and a header toggle that collapses the recent sessions list.
 * Single-value copies are handed to CopyFeedbackHelper along with the shared
 * _feedbackActiveButtons set. Copy All builds its own multi-line text by reading RecentSessions
 * from the DataContext through reflection. It then swaps the button content for a temporary
 * check-mark confirmation. Session rows are matched by the property names FormattedDate, SessionId
 * and IsCurrent, so renaming them on the bound objects quietly produces empty values rather than
 * errors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace TorteRio.UI.Controls
{
    public enum AdvisorHealthStatus { Pending, Good, Degraded, Failed }
    public enum AdvisorTab { Health, Tips }

    public partial class WorkspaceInfoPanel : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty CopyToClipboardTooltipProperty =
            DependencyProperty.Register(nameof(CopyToClipboardTooltip), typeof(string), typeof(WorkspaceInfoPanel),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CopyAllTooltipProperty =
            DependencyProperty.Register(nameof(CopyAllTooltip), typeof(string), typeof(WorkspaceInfoPanel),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CopiedFeedbackTextProperty =
            DependencyProperty.Register(nameof(CopiedFeedbackText), typeof(string), typeof(WorkspaceInfoPanel),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Appended verbatim to the current session's line in Copy All; with the empty default the
        /// current session is not marked.
        /// </summary>
        public static readonly DependencyProperty CurrentSessionSuffixProperty =
            DependencyProperty.Register(nameof(CurrentSessionSuffix), typeof(string), typeof(WorkspaceInfoPanel),
                new PropertyMetadata(string.Empty));

        public string CopyToClipboardTooltip
        {
            get => (string)GetValue(CopyToClipboardTooltipProperty);
            set => SetValue(CopyToClipboardTooltipProperty, value);
        }

        public string CopyAllTooltip
        {
            get => (string)GetValue(CopyAllTooltipProperty);
            set => SetValue(CopyAllTooltipProperty, value);
        }

        public string CopiedFeedbackText
        {
            get => (string)GetValue(CopiedFeedbackTextProperty);
            set => SetValue(CopiedFeedbackTextProperty, value);
        }

        public string CurrentSessionSuffix
        {
            get => (string)GetValue(CurrentSessionSuffixProperty);
            set => SetValue(CurrentSessionSuffixProperty, value);
        }

        public WorkspaceInfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Buttons whose content is currently swapped for feedback. ShowCopyAllFeedback ignores
        /// clicks on a button in this set, so it never captures its own feedback panel as the
        /// content to restore later.
        /// </summary>
        private readonly HashSet<System.Windows.Controls.Button> _feedbackActiveButtons = [];
        /// <summary>
        /// Starts true, so the first toggle click collapses the list and hides the Copy All button
        /// with it.
        /// </summary>
        private bool _recentSessionsExpanded = true;

        private void ToggleRecentSessions_Click(object sender, RoutedEventArgs e)
        {
            _recentSessionsExpanded = !_recentSessionsExpanded;
            RecentSessionsContent.Visibility = _recentSessionsExpanded ? Visibility.Visible : Visibility.Collapsed;
            CopyAllButton.Visibility = _recentSessionsExpanded ? Visibility.Visible : Visibility.Collapsed;

            // Rotate the chevron arrow
            if (sender is System.Windows.Controls.Button btn)
            {
                // The chevron is looked up by name inside the button's template; if the template
                // has none, only the visibility changes. It is rotated to 0 degrees when expanded
                // and -90 when collapsed.
                var chevron = btn.Template.FindName("ChevronIcon", btn) as System.Windows.Shapes.Path;
                if (chevron != null)
                {
                    chevron.RenderTransform = _recentSessionsExpanded
                        ? new RotateTransform(0)
                        : new RotateTransform(-90);
                }
            }
        }

        private void CopyRegCode_Click(object sender, RoutedEventArgs e)
        {
            CopyToClipboardWithFeedback(sender as System.Windows.Controls.Button, RegCodeValue?.Text);
        }

        private void CopyWorkspaceId_Click(object sender, RoutedEventArgs e)
        {
            CopyToClipboardWithFeedback(sender as System.Windows.Controls.Button, WorkspaceIdValue?.Text);
        }

        private void CopyClientDeviceId_Click(object sender, RoutedEventArgs e)
        {
            CopyToClipboardWithFeedback(sender as System.Windows.Controls.Button, ClientDeviceIdValue?.Text);
        }

        private void CopyRecentSessionId_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button btn && btn.Tag is string sessionId)
            {
                var dataContext = btn.DataContext;
                // FormattedDate comes from the row's DataContext by reflection; a missing or
                // non-string property yields "", and then only the bare session id is copied.
                var formattedDate = dataContext?.GetType().GetProperty("FormattedDate")?.GetValue(dataContext) as string ?? "";
                // "zzz" gives the machine's current UTC offset, such as "+01:00", so a line reads
                // "{date} (+01:00)  {id}" with two spaces before the id.
                var utcOffset = DateTimeOffset.Now.ToString("zzz");
                var sessionText = string.IsNullOrEmpty(formattedDate)
                    ? sessionId
                    : $"{formattedDate} ({utcOffset})  {sessionId}";
                CopyToClipboardWithFeedback(btn, sessionText);
            }
        }

        private void CopyAllSessions_Click(object sender, RoutedEventArgs e)
        {
            var dc = DataContext;
            if (dc == null) return;

            // RecentSessions must be an IEnumerable; any other type, or no such property, makes
            // the button do nothing.
            var sessionsProp = dc.GetType().GetProperty("RecentSessions");
            var sessions = sessionsProp?.GetValue(dc) as System.Collections.IEnumerable;
            if (sessions != null)
            {
                var utcOffset = DateTimeOffset.Now.ToString("zzz");
                var sb = new System.Text.StringBuilder();
                foreach (var session in sessions)
                {
                    var formattedDateProp = session.GetType().GetProperty("FormattedDate");
                    var sessionIdProp = session.GetType().GetProperty("SessionId");
                    var isCurrentProp = session.GetType().GetProperty("IsCurrent");

                    var formattedDate = formattedDateProp?.GetValue(session) as string ?? "";
                    var sessionId = sessionIdProp?.GetValue(session) as string ?? "";
                    // A row without an IsCurrent property counts as not current.
                    var isCurrent = (bool)(isCurrentProp?.GetValue(session) ?? false);

                    // Rows with an empty or missing SessionId are skipped. A newline is added only
                    // before the second and later lines, so the text has no trailing newline.
                    if (!string.IsNullOrEmpty(sessionId))
                    {
                        if (sb.Length > 0) sb.AppendLine();
                        sb.Append($"{formattedDate} ({utcOffset})  {sessionId}");
                        if (isCurrent) sb.Append(CurrentSessionSuffix);
                    }
                }

                // When no row produced a line, nothing is copied and no feedback is shown.
                if (sb.Length > 0)
                {
                    CopyToClipboard(sb.ToString());
                    ShowCopyAllFeedback(sender as System.Windows.Controls.Button);
                }
            }
        }

        private static void CopyToClipboard(string text)
        {
            // Empty text and the "—" placeholder are not copied. A clipboard exception is
            // swallowed, so a failed copy raises no error.
            if (!string.IsNullOrEmpty(text) && text != "—")
            {
                try { System.Windows.Clipboard.SetText(text); }
                catch { }
            }
        }

        private void CopyToClipboardWithFeedback(System.Windows.Controls.Button btn, string? text)
        {
            CopyFeedbackHelper.CopyWithFeedback(btn, text, _feedbackActiveButtons);
        }

        private void ShowCopyAllFeedback(System.Windows.Controls.Button? btn)
        {
            if (btn == null) return;
            // Clicking again while feedback is showing is ignored until the timer restores the
            // button.
            if (_feedbackActiveButtons.Contains(btn)) return;

            _feedbackActiveButtons.Add(btn);
            // Kept so the tick handler can put the button's original content back.
            var originalContent = btn.Content;
            var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            panel.Children.Add(new System.Windows.Shapes.Path
            {
                Data = System.Windows.Media.Geometry.Parse("M1,5 L4,8 L9,2"),
                Stroke = new SolidColorBrush(Color.FromRgb(0x0E, 0x70, 0x0E)),
                StrokeThickness = 1.5,
                Width = 10,
                Height = 10,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 4, 0)
            });
            panel.Children.Add(new TextBlock
            {
                Text = CopiedFeedbackText,
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(0x0E, 0x70, 0x0E))
            });
            btn.Content = panel;
            // The timer is one-shot in effect. Its first tick restores the content, removes the
            // button from the set and stops the timer.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(CopyFeedbackHelper.FeedbackDurationMs) };
            timer.Tick += (s, _) =>
            {
                btn.Content = originalContent;
                _feedbackActiveButtons.Remove(btn);
                timer.Stop();
            };
            timer.Start();
        }
    }
}
