/*
 * Hosts the main WPF window: pages are swapped into MainFrame, rendering is switched to software
 * once the native handle exists, and the last menu item to gain keyboard focus is remembered so
 * focus can return to it when a popup closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkSpacesClient.Windows.UseCases.MenuUseCase;

namespace WorkSpacesClient.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary> 
    public partial class MainWindow : Window, IMainWindow
    {
        /// <summary>
        /// Static, so it is shared by every MainWindow instance and is never cleared; it stays null
        /// until a MenuItem gains focus.
        /// </summary>
        static MenuItem? lastFocusedMenuItem;

        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource src)
            {
                // Affects only this window's HwndSource, and is set before
                // base.OnSourceInitialized so it is already in place when SourceInitialized
                // handlers run.
                src.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }

            base.OnSourceInitialized(e);
        }

        public void RegisterWindow(MenuCoordinator menuCoordinator)
        {
            menuCoordinator.RegisterWindow(this, false);
        }

        public void SetContent(UserControl userControl)
        {
            MainFrame.Content = userControl;
        }

        public void MenuItemSelected(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (e.Source is MenuItem menuItem)
            {
                lastFocusedMenuItem = menuItem;   
            } 
        }

        public void PopUpClosed()
        {
            if (lastFocusedMenuItem != null)
            {
                lastFocusedMenuItem.Focus();
            }
        }
    }
}
