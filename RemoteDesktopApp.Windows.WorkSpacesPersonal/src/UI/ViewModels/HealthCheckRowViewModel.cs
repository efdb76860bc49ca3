/*
 * Holds the display state for one health check row: a fixed check identifier, a display name, a
 * status, info text, and an icon brush derived from the status. Setting Status runs the generated
 * OnStatusChanged hook, which recomputes StatusIconBrush, so callers only need to set Status.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;
using System.Windows;
using System.Windows.Media;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels
{
    public sealed partial class HealthCheckRowViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private HealthCheckRowStatus _status;

        [ObservableProperty]
        private string _infoText;

        [ObservableProperty]
        private Brush _statusIconBrush;

        public HealthCheckName CheckName { get; }

        public HealthCheckRowViewModel(HealthCheckName checkName, string name)
        {
            CheckName = checkName;
            _name = name;
            // Assigning the field skips OnStatusChanged, so the brush below is set by hand to
            // match Pending.
            _status = HealthCheckRowStatus.Pending;
            _infoText = string.Empty;
            _statusIconBrush = GetBrush("Brand.Text.Secondary");
        }

        private static Brush GetBrush(string resourceKey)
            => Application.Current?.TryFindResource(resourceKey) as Brush ?? Brushes.Gray;

        partial void OnStatusChanged(HealthCheckRowStatus value)
        {
            // Pending, and any status not listed here, maps to the neutral secondary text brush.
            StatusIconBrush = value switch
            {
                HealthCheckRowStatus.Success => GetBrush("Brand.Status.Success"),
                HealthCheckRowStatus.Warning => GetBrush("Brand.Status.Warning"),
                HealthCheckRowStatus.Failed => GetBrush("Brand.Status.Error"),
                _ => GetBrush("Brand.Text.Secondary"),
            };
        }
    }
}
