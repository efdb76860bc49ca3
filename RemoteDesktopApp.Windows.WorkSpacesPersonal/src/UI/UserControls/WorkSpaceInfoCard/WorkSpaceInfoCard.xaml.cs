/*
 * Code-behind that exposes six dependency properties (name, registration code, region text, an
 * icon brush, a default flag and arbitrary trailing content) and holds no logic of its own. A
 * parent view sets or binds these properties. The values go through SetValue into the property
 * system, and the markup loaded by InitializeComponent reads them back through bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.UserControls.WorkSpaceInfoCard
{
    /// <summary>
    /// Reusable card control displaying WorkSpace display data.
    /// </summary>
    public partial class WorkSpaceInfoCard : UserControl
    {
        // --------------------------------------------------------------
        // Dependency properties
        // --------------------------------------------------------------

        public static readonly DependencyProperty WorkspaceNameProperty =
            DependencyProperty.Register(
                nameof(WorkspaceName),
                typeof(string),
                typeof(WorkSpaceInfoCard),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RegistrationCodeProperty =
            DependencyProperty.Register(
                nameof(RegistrationCode),
                typeof(string),
                typeof(WorkSpaceInfoCard),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RegionDisplayProperty =
            DependencyProperty.Register(
                nameof(RegionDisplay),
                typeof(string),
                typeof(WorkSpaceInfoCard),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// The metadata gives no explicit default, so IconColor reads null until a host supplies a
        /// brush.
        /// </summary>
        public static readonly DependencyProperty IconColorProperty =
            DependencyProperty.Register(
                nameof(IconColor),
                typeof(Brush),
                typeof(WorkSpaceInfoCard),
                new PropertyMetadata(propertyChangedCallback: null));

        /// <summary>
        /// Defaults to false, so a card is not flagged unless the host sets it.
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register(
                nameof(IsDefault),
                typeof(bool),
                typeof(WorkSpaceInfoCard),
                new PropertyMetadata(false));

        /// <summary>
        /// Typed as object so a host can pass any element or data; it reads null when unset.
        /// </summary>
        public static readonly DependencyProperty TrailingContentProperty =
            DependencyProperty.Register(
                nameof(TrailingContent),
                typeof(object),
                typeof(WorkSpaceInfoCard),
                new PropertyMetadata(propertyChangedCallback: null));

        // --------------------------------------------------------------
        // CLR wrappers
        // --------------------------------------------------------------

        public string WorkspaceName
        {
            get => (string)GetValue(WorkspaceNameProperty);
            set => SetValue(WorkspaceNameProperty, value);
        }

        public string RegistrationCode
        {
            get => (string)GetValue(RegistrationCodeProperty);
            set => SetValue(RegistrationCodeProperty, value);
        }

        public string RegionDisplay
        {
            get => (string)GetValue(RegionDisplayProperty);
            set => SetValue(RegionDisplayProperty, value);
        }

        public Brush IconColor
        {
            get => (Brush)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        public bool IsDefault
        {
            get => (bool)GetValue(IsDefaultProperty);
            set => SetValue(IsDefaultProperty, value);
        }

        public object TrailingContent
        {
            // No cast is needed because the property is registered as object.
            get => GetValue(TrailingContentProperty);
            set => SetValue(TrailingContentProperty, value);
        }

        public WorkSpaceInfoCard()
        {
            // Builds the element tree from the paired XAML; the bindings to the properties above
            // only exist after this runs.
            InitializeComponent();
        }
    }
}
