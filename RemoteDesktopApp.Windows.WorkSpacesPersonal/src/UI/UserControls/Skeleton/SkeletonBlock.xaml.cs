/*
 * Code-behind for a UserControl that adds one bindable setting, CornerRadius, which defaults to a
 * uniform 4 on every corner; InitializeComponent loads the paired XAML, where that value can be
 * bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.UserControls.Skeleton
{
    public partial class SkeletonBlock : UserControl
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                nameof(CornerRadius),
                typeof(CornerRadius),
                typeof(SkeletonBlock),
                new PropertyMetadata(new CornerRadius(4)));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public SkeletonBlock()
        {
            InitializeComponent();
        }
    }
}
