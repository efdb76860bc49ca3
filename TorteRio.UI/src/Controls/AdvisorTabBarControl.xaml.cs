/*
 * Keeps a SelectedTab dependency property and the TabHealth and TabTips elements in step in both
 * directions. A change to SelectedTab from code or a binding checks the matching element, while
 * OnTabChanged writes SelectedTab from the elements and raises the bubbling SelectedTabChanged
 * event. A shared _suppressTabSync flag stops each direction from re-triggering the other, and the
 * event is raised only from OnTabChanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls
{
    public partial class AdvisorTabBarControl : UserControl
    {
        public static readonly DependencyProperty Tab1LabelProperty =
            DependencyProperty.Register(nameof(Tab1Label), typeof(string), typeof(AdvisorTabBarControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty Tab2LabelProperty =
            DependencyProperty.Register(nameof(Tab2Label), typeof(string), typeof(AdvisorTabBarControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to AdvisorTab.Health and binds two-way by default, so a plain binding also
        /// pushes element-driven changes back to its source.
        /// </summary>
        public static readonly DependencyProperty SelectedTabProperty =
            DependencyProperty.Register(nameof(SelectedTab), typeof(AdvisorTab), typeof(AdvisorTabBarControl),
                new FrameworkPropertyMetadata(AdvisorTab.Health, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTabChanged));

        public static readonly RoutedEvent SelectedTabChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SelectedTabChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvisorTabBarControl));

        public string Tab1Label
        {
            get => (string)GetValue(Tab1LabelProperty);
            set => SetValue(Tab1LabelProperty, value);
        }

        public string Tab2Label
        {
            get => (string)GetValue(Tab2LabelProperty);
            set => SetValue(Tab2LabelProperty, value);
        }

        public AdvisorTab SelectedTab
        {
            get => (AdvisorTab)GetValue(SelectedTabProperty);
            set => SetValue(SelectedTabProperty, value);
        }

        /// <summary>
        /// True while either sync path is running; both handlers return early when it is set, which
        /// breaks the loop between setting IsChecked and setting SelectedTab.
        /// </summary>
        private bool _suppressTabSync;

        private static void OnSelectedTabChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The named elements are null until InitializeComponent has run, so an earlier value
            // change skips syncing and the elements keep their initial state.
            if (d is AdvisorTabBarControl control && control.TabHealth != null && control.TabTips != null)
            {
                if (control._suppressTabSync)
                {
                    return;
                }

                control._suppressTabSync = true;
                try
                {
                    var newTab = (AdvisorTab)e.NewValue;
                    // Only checks an element that is not already checked; a value that is neither
                    // Health nor Tips changes nothing.
                    if (newTab == AdvisorTab.Health && control.TabHealth.IsChecked != true)
                    {
                        control.TabHealth.IsChecked = true;
                    }
                    else if (newTab == AdvisorTab.Tips && control.TabTips.IsChecked != true)
                    {
                        control.TabTips.IsChecked = true;
                    }
                }
                finally
                {
                    control._suppressTabSync = false;
                }
            }
        }

        public event RoutedEventHandler SelectedTabChanged
        {
            add { AddHandler(SelectedTabChangedEvent, value); }
            remove { RemoveHandler(SelectedTabChangedEvent, value); }
        }

        public AdvisorTabBarControl()
        {
            InitializeComponent();
        }

        private void OnTabChanged(object sender, RoutedEventArgs e)
        {
            if (TabHealth == null || TabTips == null)
            {
                return;
            }

            if (_suppressTabSync)
            {
                return;
            }

            _suppressTabSync = true;
            try
            {
                // Any state other than TabHealth checked, including null, maps to Tips. Example:
                // the user checks TabTips, SelectedTab becomes Tips, OnSelectedTabChanged sees the
                // flag and returns, then the event is raised once.
                SelectedTab = TabHealth.IsChecked == true ? AdvisorTab.Health : AdvisorTab.Tips;
                RaiseEvent(new RoutedEventArgs(SelectedTabChangedEvent));
            }
            finally
            {
                _suppressTabSync = false;
            }
        }
    }
}
