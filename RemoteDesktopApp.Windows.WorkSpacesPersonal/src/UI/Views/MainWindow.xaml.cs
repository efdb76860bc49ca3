/*
 * Hosts the app's main window. It swaps views into a content frame, slides an overlay side panel
 * in from the right over a scrim, and animates an update toast when it appears. The window's size
 * and position are fitted to SystemParameters.WorkArea when the native window is created and again
 * after display settings change. An optional callback given with each side panel runs after that
 * panel closes, whether it closes by slide-out or is replaced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

public partial class MainWindow : Window, INavigationWindow
{
    /// <summary>
    /// Hidden X offset of the side panel in device-independent pixels, and the start or end value
    /// of its slide animations.
    /// </summary>
    private const double SidePanelWidthValue = 320;

    /// <summary>
    /// True while the slide-out runs, so repeated HideSidePanel calls (such as a second scrim
    /// click) do not start another animation.
    /// </summary>
    private bool _isSidePanelClosing;
    /// <summary>
    /// On-closed callback from ShowSidePanel; each close path invokes it once and then clears it.
    /// </summary>
    private Action? _sidePanelClosedCallback;

    System.Windows.Threading.Dispatcher INavigationWindow.Dispatcher => Dispatcher;

    public MainWindow()
    {
        InitializeComponent();

        // Starts the panel translated off to the right so it is hidden before its first show.
        SidePanelTranslate.X = SidePanelWidthValue;

        SourceInitialized += OnSourceInitialized;
        ContentRendered += OnContentRendered;
        // Static event, so it keeps a reference to this window until OnWindowClosed unsubscribes.
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        Closed += OnWindowClosed;
    }

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        ClampAndCenterWindow();
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
    }

    private void OnDisplaySettingsChanged(object? sender, EventArgs e)
    {
        // Queues the clamp on the window's own dispatcher rather than running it on whatever
        // thread raised the event.
        Dispatcher.BeginInvoke(new Action(ClampAndCenterWindow));
    }

    private void ClampAndCenterWindow()
    {
        var workArea = SystemParameters.WorkArea;

        // Clamp window size so it never exceeds the current monitor's work area
        var clampedWidth  = Math.Min(ApplicationConstants.MainWindowDesignWidth, workArea.Width);
        var clampedHeight = Math.Min(ApplicationConstants.MainWindowDesignHeight, workArea.Height);

        // Resizes only when the current size is off by more than one pixel. With a 1280×680 work
        // area at the origin and a clamped size of 1000×680, the window is centered at Left =
        // (1280 − 1000) / 2 + 0 = 140 and Top = 0.
        if (Math.Abs(Width - clampedWidth) > 1 || Math.Abs(Height - clampedHeight) > 1)
        {
            Width  = clampedWidth;
            Height = clampedHeight;
            // Re-center when forced to resize
            Left = (workArea.Width  - Width)  / 2 + workArea.Left;
            Top  = (workArea.Height - Height) / 2 + workArea.Top;
            // A freshly centered window already fits inside the work area, so the edge clamps
            // below are skipped.
            return;
        }

        // Clamp position so the window never lands off-screen
        if (Left < workArea.Left)
            Left = workArea.Left;
        if (Top < workArea.Top)
            Top = workArea.Top;
        if (Left + Width > workArea.Right)
            Left = workArea.Right - Width;
        if (Top + Height > workArea.Bottom)
            Top = workArea.Bottom - Height;
    }

    private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Double-clicks are ignored; only single presses start a drag
        if (e.ClickCount == 2)
            return;

        DragMove();
    }

    public void NavigateTo(UserControl view)
    {
        MainFrame.Content = view;
    }

    public UserControl? CurrentContent => MainFrame.Content as UserControl;

    public bool IsSidePanelOpen => SidePanel.Visibility == Visibility.Visible;

    public void ShowSidePanel(UserControl view, Action? onClosed = null)
    {
        // An open panel, including one mid slide-out, is torn down without animation, and its old
        // callback fires before the new one is stored.
        if (IsSidePanelOpen)
            HideSidePanelImmediate();

        _sidePanelClosedCallback = onClosed;
        SidePanelContent.Content = view;
        SidePanel.Visibility = Visibility.Visible;
        SidePanelScrim.Visibility = Visibility.Visible;

        // Slides X from 320 to 0 over 200 ms, decelerating.
        var slideIn = new DoubleAnimation(SidePanelWidthValue, 0, new Duration(TimeSpan.FromMilliseconds(200)))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        SidePanelTranslate.BeginAnimation(TranslateTransform.XProperty, slideIn);
    }

    public void HideSidePanel()
    {
        if (!IsSidePanelOpen || _isSidePanelClosing)
            return;

        _isSidePanelClosing = true;
        // Hides the scrim at once, while the panel content stays visible until the slide finishes.
        SidePanelScrim.Visibility = Visibility.Collapsed;

        var slideOut = new DoubleAnimation(0, SidePanelWidthValue, new Duration(TimeSpan.FromMilliseconds(150)))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
        };
        // Clears the content and runs the callback only after the animation completes, so the
        // panel does not empty while it is still on screen.
        slideOut.Completed += (_, _) =>
        {
            SidePanel.Visibility = Visibility.Collapsed;
            SidePanelContent.Content = null;
            _isSidePanelClosing = false;
            _sidePanelClosedCallback?.Invoke();
            _sidePanelClosedCallback = null;
        };
        SidePanelTranslate.BeginAnimation(TranslateTransform.XProperty, slideOut);
    }

    private void HideSidePanelImmediate()
    {
        // Passing null removes the running animation; otherwise the animation would keep
        // overriding the X value set next.
        SidePanelTranslate.BeginAnimation(TranslateTransform.XProperty, null);
        SidePanelTranslate.X = SidePanelWidthValue;
        SidePanel.Visibility = Visibility.Collapsed;
        SidePanelScrim.Visibility = Visibility.Collapsed;
        SidePanelContent.Content = null;
        _isSidePanelClosing = false;
        _sidePanelClosedCallback?.Invoke();
        _sidePanelClosedCallback = null;
    }

    private void SidePanelScrim_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        HideSidePanel();
    }

    private void OnContentRendered(object? sender, EventArgs e)
    {
        // Covers a toast that is already visible at first render, since
        // UpdateToast_IsVisibleChanged ignores changes before the window is loaded.
        if (UpdateToast.Visibility == System.Windows.Visibility.Visible)
        {
            PlayUpdateToastSlideIn();
        }
    }

    private void UpdateToast_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (IsLoaded && e.NewValue is true)
        {
            PlayUpdateToastSlideIn();
        }
    }

    /// <summary>
    /// Fades the toast from 0 to 1 opacity while sliding it 24 px in from the right, both over 300
    /// ms.
    /// </summary>
    private void PlayUpdateToastSlideIn()
    {
        var fade = new DoubleAnimation
        {
            From = 0.0,
            To = 1.0,
            Duration = TimeSpan.FromMilliseconds(300),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        UpdateToast.BeginAnimation(UIElement.OpacityProperty, fade);

        var slide = new DoubleAnimation
        {
            From = 24.0,
            To = 0.0,
            Duration = TimeSpan.FromMilliseconds(300),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        UpdateToastTranslate.BeginAnimation(TranslateTransform.XProperty, slide);
    }
}
