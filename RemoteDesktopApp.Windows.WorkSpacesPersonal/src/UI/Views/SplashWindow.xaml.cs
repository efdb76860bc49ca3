using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TorteRio.UI;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views
{
    /// <summary>
    /// Pulsating logo splash shown during pre-UI init. Runs on its own STA thread
    /// with its own Dispatcher so animations keep ticking while the main thread is
    /// blocked on heavy init.
    /// </summary>
    public partial class SplashWindow : Window
    {
        // Pulse: scale 0.8 <-> 1.3, opacity 0.1 <-> 0.6, 1.25 s, sine ease, autoreverse, forever
        private const double PulseScaleFrom = 0.8;
        private const double PulseScaleTo = 1.3;
        private const double PulseOpacityFrom = 0.1;
        private const double PulseOpacityTo = 0.6;
        private const double PulseCycleSeconds = 1.25;
        private const int FadeOutDurationMs = 300;
        /// <summary>
        /// Upper bound on how long the caller waits for the splash thread to create its window.
        /// </summary>
        private const int InitTimeoutSeconds = 3;

        public SplashWindow()
        {
            InitializeComponent();
            StatusText.Text = LocalizationManager.Instance.GetString("SPLASH_STARTING");
            ContentRendered += OnContentRendered;
        }

        private void OnContentRendered(object? sender, EventArgs e)
        {
            // With AutoReverse one full grow-and-shrink takes twice this period, 2.5 s.
            var period = new Duration(TimeSpan.FromSeconds(PulseCycleSeconds));
            var easing = new SineEase { EasingMode = EasingMode.EaseInOut };

            // Scale X and Y use the same values so the ellipse pulses uniformly around its centre.
            var scaleX = new DoubleAnimation(PulseScaleFrom, PulseScaleTo, period)
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = easing,
            };
            var scaleY = new DoubleAnimation(PulseScaleFrom, PulseScaleTo, period)
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = easing,
            };
            var opacity = new DoubleAnimation(PulseOpacityFrom, PulseOpacityTo, period)
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = easing,
            };

            // Animations start after the first render so the pulse does not begin before the
            // window is on screen.
            PulseScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);
            PulseScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);
            PulseEllipse.BeginAnimation(OpacityProperty, opacity);
        }

        /// <summary>
        /// Fade out, then close. Fires on the splash's own dispatcher — main thread
        /// can call via <see cref="Dispatcher.Invoke(Action)"/>.
        /// </summary>
        internal void FadeOutAndClose()
        {
            // Must run on the splash thread, since the window belongs to that thread's dispatcher.
            var fadeOut = new DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(FadeOutDurationMs));
            fadeOut.Completed += (_, _) =>
            {
                Close();
                // Ends Dispatcher.Run on the splash thread so it can exit after the window closes.
                Dispatcher.InvokeShutdown();
            };
            BeginAnimation(OpacityProperty, fadeOut);
        }

        /// <summary>
        /// Spins up a dedicated STA thread, shows <see cref="SplashWindow"/> on it, and
        /// blocks the caller until the window is created (or init times out). The returned
        /// <see cref="SplashHandle"/> is used to dismiss the splash on the main thread.
        /// </summary>
        internal static SplashHandle ShowOnDedicatedThread()
        {
            // Signals once the window exists (or creation failed); the caller waits on it.
            var ready = new ManualResetEventSlim(false);
            SplashWindow? window = null;
            // 0 = pending, 1 = window claimed by the splash thread, 2 = caller stopped waiting.
            int splashState = 0;

            var thread = new Thread(() =>
            {
                try
                {
                    window = new SplashWindow();
                    // Theme is applied before Show so the first frame is already themed.
                    ThemeManager.ApplyToElement(window, AppTheme.System);
                    if (Interlocked.CompareExchange(ref splashState, 1, 0) != 0)
                        return;                  // caller already returned without a window
                    ready.Set();                 // unblock caller while we pump
                    window.Show();
                    Dispatcher.Run();             // this thread's dispatcher
                }
                catch (Exception)
                {
                    // On failure the caller is released at once and gets a handle with no window,
                    // so Dismiss does nothing.
                    ready.Set();
                }
            })
            {
                // Background thread so a splash still running cannot keep the process alive.
                IsBackground = true,
                Name = "SplashScreenThread",
            };
            // WPF windows require an STA thread; it must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // On timeout, unless the thread has already claimed the window, it is told not to show one.
            if (!ready.Wait(TimeSpan.FromSeconds(InitTimeoutSeconds))
                && Interlocked.CompareExchange(ref splashState, 2, 0) == 0)
                return new SplashHandle(null);
            return new SplashHandle(window);
        }
    }

    /// <summary>
    /// Main-thread handle used to dismiss a splash window owned by
    /// <see cref="SplashWindow.ShowOnDedicatedThread"/>.
    /// </summary>
    internal sealed class SplashHandle
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private SplashWindow? _window;

        internal SplashHandle(SplashWindow? window)
        {
            _window = window;
        }

        /// <summary>
        /// Tears the splash window down on its own dispatcher. Safe to call from the
        /// main thread; no-op if splash was never shown.
        /// </summary>
        public void Dismiss(Window? activateAfter = null)
        {
            // Atomic swap makes Dismiss run its teardown at most once even if called from several
            // threads.
            var w = Interlocked.Exchange(ref _window, null);
            if (w is null) return;

            try
            {
                // Invoke blocks until the fade starts on the splash thread; errors such as a
                // dispatcher already shut down are swallowed.
                w.Dispatcher.Invoke(() => w.FadeOutAndClose());
            }
            catch (Exception)
            {
            }

            if (activateAfter is not null)
            {
                // Handle is zero until the window's source is created, so activation is then
                // skipped.
                var hwnd = new System.Windows.Interop.WindowInteropHelper(activateAfter).Handle;
                if (hwnd != IntPtr.Zero)
                    SetForegroundWindow(hwnd);
            }
        }
    }
}
