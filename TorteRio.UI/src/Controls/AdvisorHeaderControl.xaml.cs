/*
 * Exposes two boolean flags and five strings as dependency properties so a host can configure a
 * header: a title, flags named for showing dock and refresh buttons, and tooltip texts for dock,
 * undock, refresh and close. The class only stores these values; it handles no clicks and decides
 * nothing about which tooltip applies. Wrappers forward straight to GetValue and SetValue, so
 * bound and assigned values share one store.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls
{
    public partial class AdvisorHeaderControl : UserControl
    {
        /// <summary>
        /// Defaults to false, so the flag reads false until a host sets it; the same holds for
        /// ShowRefreshButton.
        /// </summary>
        public static readonly DependencyProperty ShowDockButtonProperty =
            DependencyProperty.Register(nameof(ShowDockButton), typeof(bool), typeof(AdvisorHeaderControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowRefreshButtonProperty =
            DependencyProperty.Register(nameof(ShowRefreshButton), typeof(bool), typeof(AdvisorHeaderControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(AdvisorHeaderControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Dock and undock tooltips are kept as separate values; no code here switches between
        /// them, so a host should set both.
        /// </summary>
        public static readonly DependencyProperty DockTooltipProperty =
            DependencyProperty.Register(nameof(DockTooltip), typeof(string), typeof(AdvisorHeaderControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UndockTooltipProperty =
            DependencyProperty.Register(nameof(UndockTooltip), typeof(string), typeof(AdvisorHeaderControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RefreshTooltipProperty =
            DependencyProperty.Register(nameof(RefreshTooltip), typeof(string), typeof(AdvisorHeaderControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CloseTooltipProperty =
            DependencyProperty.Register(nameof(CloseTooltip), typeof(string), typeof(AdvisorHeaderControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Unboxes the stored value with a cast to bool; the registration's bool type and false
        /// default keep null out of this store.
        /// </summary>
        public bool ShowDockButton
        {
            get => (bool)GetValue(ShowDockButtonProperty);
            set => SetValue(ShowDockButtonProperty, value);
        }

        public bool ShowRefreshButton
        {
            get => (bool)GetValue(ShowRefreshButtonProperty);
            set => SetValue(ShowRefreshButtonProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string DockTooltip
        {
            get => (string)GetValue(DockTooltipProperty);
            set => SetValue(DockTooltipProperty, value);
        }

        public string UndockTooltip
        {
            get => (string)GetValue(UndockTooltipProperty);
            set => SetValue(UndockTooltipProperty, value);
        }

        public string RefreshTooltip
        {
            get => (string)GetValue(RefreshTooltipProperty);
            set => SetValue(RefreshTooltipProperty, value);
        }

        public string CloseTooltip
        {
            get => (string)GetValue(CloseTooltipProperty);
            set => SetValue(CloseTooltipProperty, value);
        }

        /// <summary>
        /// Loads the component layout; nothing else runs at construction.
        /// </summary>
        public AdvisorHeaderControl()
        {
            InitializeComponent();
        }
    }
}
