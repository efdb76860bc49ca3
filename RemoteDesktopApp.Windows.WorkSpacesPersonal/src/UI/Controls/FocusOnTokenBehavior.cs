using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls
{
    /// <summary>
    /// Attached behaviour that moves keyboard focus to the host element whenever
    /// the bound <see cref="QuestionViewModel.FocusRequestToken"/> advances. Used by
    /// <see cref="ApertureFormControl"/> templates so that submit validation can focus
    /// the first invalid field via a single VM-state change while the actual
    /// <see cref="UIElement.Focus"/> call lives in the renderer XAML (mvvm-lite split).
    /// </summary>
    public static class FocusOnTokenBehavior
    {
        /// <summary>
        /// Default 0 means no request yet; each RequestFocus raises the value, so every change
        /// after 0 is a focus request.
        /// </summary>
        public static readonly DependencyProperty TokenProperty =
            DependencyProperty.RegisterAttached(
                "Token",
                typeof(int),
                typeof(FocusOnTokenBehavior),
                new PropertyMetadata(0, OnTokenChanged));

        public static int GetToken(DependencyObject obj) => (int)obj.GetValue(TokenProperty);

        public static void SetToken(DependencyObject obj, int value) => obj.SetValue(TokenProperty, value);

        private static void OnTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
            {
                return;
            }
            // Skips the reset to the default, which happens when a template is recycled or
            // rebound.
            if ((int)e.NewValue == 0 /* initial binding default */)
            {
                return;
            }
            // Deferred to Input priority so the focus call runs after pending layout and template
            // work, when the element may not yet be ready to take focus.
            element.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (element.Focusable)
                {
                    element.Focus();
                }
                else
                {
                    // For container templates such as a radio group, focus goes to the first
                    // focusable child instead.
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }
            }), DispatcherPriority.Input);
        }
    }
}
