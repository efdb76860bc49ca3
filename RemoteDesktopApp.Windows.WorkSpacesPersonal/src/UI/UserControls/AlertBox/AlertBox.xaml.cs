/*
 * Provides an inline alert control with three bindable dependency properties (kind, message text
 * and a visibility flag), plus a one-way converter that turns a DialogKind into an icon resource
 * key string. Defaults are Info, an empty message and visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TorteRio.UI.Dialogs;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.UserControls.AlertBox
{
    /// <summary>
    /// Reusable inline alert banner for non-blocking status / error feedback inside dialogs.
    /// </summary>
    public partial class AlertBox : UserControl
    {
        /// <summary>
        /// Defaults to Info, which the converter below maps to the info icon key.
        /// </summary>
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(
                nameof(Kind), typeof(DialogKind), typeof(AlertBox),
                new PropertyMetadata(DialogKind.Info));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                nameof(Message), typeof(string), typeof(AlertBox),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to true, so a newly placed alert counts as shown until something sets it false.
        /// </summary>
        public static readonly DependencyProperty IsAlertVisibleProperty =
            DependencyProperty.Register(
                nameof(IsAlertVisible), typeof(bool), typeof(AlertBox),
                new PropertyMetadata(true));

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue, and bindings and styles set
        /// the dependency properties directly, so logic added to a getter or setter would be
        /// skipped.
        /// </summary>
        public DialogKind Kind
        {
            get => (DialogKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool IsAlertVisible
        {
            get => (bool)GetValue(IsAlertVisibleProperty);
            set => SetValue(IsAlertVisibleProperty, value);
        }

        public AlertBox()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Maps <see cref="DialogKind"/> to the matching <c>Icon.Status*</c> resource key.
    /// </summary>
    public class AlertKindToIconSymbolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, unset or non-DialogKind input falls back to Info; for example, a null binding
            // value yields "Icon.StatusInfo".
            var kind = value is DialogKind k ? k : DialogKind.Info;
            // Returns a resource key string, not the icon itself; Error maps to the Negative key
            // and Success to the Positive key.
            return kind switch
            {
                DialogKind.Info => "Icon.StatusInfo",
                DialogKind.Warning => "Icon.StatusWarning",
                DialogKind.Error => "Icon.StatusNegative",
                DialogKind.Success => "Icon.StatusPositive",
                _ => "Icon.StatusInfo",
            };
        }

        /// <summary>
        /// Conversion is one-way only, so a binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }
}
