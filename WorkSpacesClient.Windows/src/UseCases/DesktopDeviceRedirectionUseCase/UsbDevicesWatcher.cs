/*
 * Watches WMI for Win32_USBHub instances being created or deleted, and raises DeviceListChanged on
 * the main thread once changes settle. Both watchers feed DeviceChangedEvent, which restarts a 500
 * ms timer, so UsbDeviceListChanged fires only after no event has arrived for that long. Start
 * must be called before events arrive. Failures during construction, Start and Stop are logged
 * rather than thrown.
 */
using System;
using System.Management;
using System.Timers;
using System.Threading.Tasks;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase
{
    public class UsbDevicesWatcher : IUsbDevicesWatcher
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Created disabled; it runs only after DeviceChangedEvent starts it, and
        /// UsbDeviceListChanged stops it so it fires once per burst.
        /// </summary>
        private readonly Timer _deviceChangedTimer = new Timer(500) { Enabled = false };
        
        // It's important that we store this as a private reference, so there is a direct reference
        // in the object graph, which ultimately is needed to ensure the ManagementScope stays alive
        private ManagementEventWatcher _insertWatcher;
        private ManagementEventWatcher _removeWatcher;

        public event Func<Task> DeviceListChanged;

        public UsbDevicesWatcher(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            _deviceChangedTimer.Elapsed += UsbDeviceListChanged;

            try
            {
                // WITHIN 2 makes WMI poll every 2 seconds, so a change can be reported up to about
                // that late.
                var eventQueryInsert = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                _insertWatcher = new ManagementEventWatcher(eventQueryInsert);
                _insertWatcher.EventArrived += DeviceChangedEvent;

                var eventQueryRemove = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                _removeWatcher = new ManagementEventWatcher(eventQueryRemove);
                _removeWatcher.EventArrived += DeviceChangedEvent;
            }
            catch (Exception ex)
            {
                // If construction fails partway, one or both watcher fields stay null; Start, Stop
                // and Dispose all allow for null fields.
                Log.Warning($"Unable to construct USB Device Watcher, meaning devices will not update in device redirection dialog: {ex.Message}");
            }
        }

        public void Start()
        {
            try
            {
                // The null-conditional calls make Start a no-op for any watcher that was never
                // constructed.
                _insertWatcher?.Start();
                _removeWatcher?.Start();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to start USB Device Watcher, meaning devices will not update in device redirection dialog: {ex.Message}");
            }
        }

        public void Stop()
        {
            try
            {
                _insertWatcher?.Stop();
                _removeWatcher?.Stop();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to stop USB Device Watcher: {ex.Message}");
            }
        }

        /// <summary>
        /// Debounces the events for half a second before calling UsbDeviceListChanged.
        /// </summary>
        private void DeviceChangedEvent(object sender, EventArrivedEventArgs e)
        {
            // Stop followed by Start restarts the 500 ms countdown: events at 0, 200 and 400 ms
            // give one notification about 900 ms after the first event.
            _deviceChangedTimer.Stop();
            _deviceChangedTimer.Start();
        }

        private void UsbDeviceListChanged(object sender, ElapsedEventArgs e)
        {
            // Stopped here because a System.Timers.Timer repeats by default; Elapsed runs on a
            // thread-pool thread, which is why the event is raised through the main thread.
            _deviceChangedTimer.Stop();
            _windowManager.ExecuteOnMainThread(() =>
            {
                // The handler returns a Task that is not awaited; with several subscribers, Invoke
                // runs them in turn and returns only the last Task.
                DeviceListChanged?.Invoke();
            });
        }

        /// <summary>
        /// Clean up the event watchers.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribed before disposal so the timer no longer calls back into this object.
            _deviceChangedTimer.Elapsed -= UsbDeviceListChanged;
            _deviceChangedTimer?.Dispose();

            if (_insertWatcher != null)
            {
                // Handlers are detached and the fields set to null, so a second Dispose skips
                // these blocks.
                _insertWatcher.EventArrived -= DeviceChangedEvent;
                _insertWatcher?.Dispose();
                _insertWatcher = null;
            }

            if (_removeWatcher != null)
            {
                _removeWatcher.EventArrived -= DeviceChangedEvent;
                _removeWatcher.Dispose();
                _removeWatcher = null;
            }
        }
    }
}
