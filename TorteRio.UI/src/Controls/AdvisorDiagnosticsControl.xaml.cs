/*
 * Exposes string dependency properties through which a host supplies text for section headers, a
 * statistics format string, four health-state texts and chart time labels. Each property is
 * registered once as a static field and wrapped by a CLR property that only forwards to GetValue
 * and SetValue, so a binding and a direct assignment reach the same stored value. Every default is
 * an empty string, so an unset property reads as "" rather than null. The class holds no other
 * state and does no formatting itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls
{
    public partial class AdvisorDiagnosticsControl : UserControl
    {
        /// <summary>
        /// Registered under nameof(NetworkSectionHeader), so renaming the CLR property keeps the
        /// registration name in step; WPF bindings look the value up by this name and the owner
        /// type.
        /// </summary>
        public static readonly DependencyProperty NetworkSectionHeaderProperty =
            DependencyProperty.Register(nameof(NetworkSectionHeader), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ClientSectionHeaderProperty =
            DependencyProperty.Register(nameof(ClientSectionHeader), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Stored as plain text; nothing here passes it to string.Format, so any placeholders it
        /// holds are filled in by whatever code reads it.
        /// </summary>
        public static readonly DependencyProperty StatsFormatProperty =
            DependencyProperty.Register(nameof(StatsFormat), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// The four health texts are independent properties; the control keeps no notion of a
        /// current health state, and nothing here chooses among them.
        /// </summary>
        public static readonly DependencyProperty HealthGoodTextProperty =
            DependencyProperty.Register(nameof(HealthGoodText), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));
                
        public static readonly DependencyProperty HealthDegradedTextProperty =
            DependencyProperty.Register(nameof(HealthDegradedText), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));
                
        public static readonly DependencyProperty HealthPoorTextProperty =
            DependencyProperty.Register(nameof(HealthPoorText), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));
                
        public static readonly DependencyProperty HealthCheckingTextProperty =
            DependencyProperty.Register(nameof(HealthCheckingText), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Seconds, minutes and hours suffixes are stored separately with no link between them;
        /// setting one leaves the others at their own values.
        /// </summary>
        public static readonly DependencyProperty ChartSecondsSuffixProperty =
            DependencyProperty.Register(nameof(ChartSecondsSuffix), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ChartMinutesSuffixProperty =
            DependencyProperty.Register(nameof(ChartMinutesSuffix), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ChartHoursSuffixProperty =
            DependencyProperty.Register(nameof(ChartHoursSuffix), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ChartNowLabelProperty =
            DependencyProperty.Register(nameof(ChartNowLabel), typeof(string), typeof(AdvisorDiagnosticsControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// WPF bindings and styles call GetValue and SetValue directly and skip this wrapper, so
        /// logic added to the getter or setter would not run for bound values; put it in property
        /// metadata instead.
        /// </summary>
        public string NetworkSectionHeader
        {
            get => (string)GetValue(NetworkSectionHeaderProperty);
            set => SetValue(NetworkSectionHeaderProperty, value);
        }

        public string ClientSectionHeader
        {
            get => (string)GetValue(ClientSectionHeaderProperty);
            set => SetValue(ClientSectionHeaderProperty, value);
        }

        public string StatsFormat
        {
            get => (string)GetValue(StatsFormatProperty);
            set => SetValue(StatsFormatProperty, value);
        }

        public string HealthGoodText
        {
            get => (string)GetValue(HealthGoodTextProperty);
            set => SetValue(HealthGoodTextProperty, value);
        }

        public string HealthDegradedText
        {
            get => (string)GetValue(HealthDegradedTextProperty);
            set => SetValue(HealthDegradedTextProperty, value);
        }

        public string HealthPoorText
        {
            get => (string)GetValue(HealthPoorTextProperty);
            set => SetValue(HealthPoorTextProperty, value);
        }

        public string HealthCheckingText
        {
            get => (string)GetValue(HealthCheckingTextProperty);
            set => SetValue(HealthCheckingTextProperty, value);
        }

        public string ChartSecondsSuffix
        {
            get => (string)GetValue(ChartSecondsSuffixProperty);
            set => SetValue(ChartSecondsSuffixProperty, value);
        }

        public string ChartMinutesSuffix
        {
            get => (string)GetValue(ChartMinutesSuffixProperty);
            set => SetValue(ChartMinutesSuffixProperty, value);
        }

        public string ChartHoursSuffix
        {
            get => (string)GetValue(ChartHoursSuffixProperty);
            set => SetValue(ChartHoursSuffixProperty, value);
        }

        public string ChartNowLabel
        {
            get => (string)GetValue(ChartNowLabelProperty);
            set => SetValue(ChartNowLabelProperty, value);
        }

        /// <summary>
        /// InitializeComponent loads the control's component layout and is the constructor's only
        /// work.
        /// </summary>
        public AdvisorDiagnosticsControl()
        {
            InitializeComponent();
        }
    }
}
