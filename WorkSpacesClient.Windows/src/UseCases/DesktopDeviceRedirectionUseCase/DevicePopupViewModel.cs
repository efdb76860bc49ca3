/*
 * Backs a device-redirection dialog. PopulateDeviceList turns incoming DTOs into DeviceViewModel
 * rows: usable devices go into DisplayedDevices, which is filtered through a collection view that
 * can hide HID devices, and the rest go into NotUseableDevices. Each row keeps a back-reference to
 * this view model, so changing its Location can force other Display rows to Local and always
 * re-checks whether Save is enabled. Save is enabled only when a row's location differs from its
 * source DTO or the remember checkbox differs from its recorded baseline. Save, Cancel and
 * InstallDriver all close the dialog and mark it closed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Threading;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WPFCustomMessageBox;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Services.Localization;
using Log = WorkSpacesClient.Common.Infrastructure.Diagnostics.Log;

namespace WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase
{
    /// <summary>
    /// Data and visibility flags come in through public methods such as PopulateDeviceList and the
    /// Show* toggles; user actions go back out through the inherited Presenter.
    /// </summary>
    public class DevicePopupViewModel : DialogViewModelBase<IDesktopDeviceRedirectionPresenterInput>, IDesktopDeviceRedirectionPresenterOutput
    {
        // Private members
        private ICollectionView devicesView;
        /// <summary>
        /// Read only for its Name, to choose between the two sets of driver-install strings;
        /// subclasses can also reach it through GetProtocolManager.
        /// </summary>
        private ProtocolManager _protocolManager;
        private bool _showInstallDriver;
        private bool _showUpdateDriver;
        private bool _showRememberDeviceState;
        private bool _rememberDevicesState;
        /// <summary>
        /// Baseline for the remember checkbox, written only by SetRememberDevicesStateProperty;
        /// IsChanged and SaveCommandCanExecute compare the live value against it.
        /// </summary>
        private bool _initialRememberDevicesState;
        /// <summary>
        /// Starts true, so HID devices are shown until ShowHID is cleared.
        /// </summary>
        private bool _showHID = true;
        private string _message;
        private string _driverInstallBtnTxt;
        private string _driverInstallMsgTxt_1;
        private string _driverInstallMsgTxt_2;
        private string _driverInstallMsgTxt_3;
        private string _driverInstallTitleTxt;

        // Public properties
        public ObservableCollection<DeviceViewModel> DisplayedDevices { get; }
        /// <summary>
        /// Holds devices whose DTO has Useable false; they are never filtered, sent by Save or
        /// compared in SaveCommandCanExecute.
        /// </summary>
        public ObservableCollection<DeviceViewModel> NotUseableDevices { get; }
        /// <summary>
        /// Fixed two-item list of location choices; OnLanguageChanged relies on index 0 being Local
        /// and index 1 being Remote.
        /// </summary>
        public ObservableCollection<DeviceRedirectionState> RedirectionStates { get; }
        public RelayCommand SaveCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand InstallDriverCommand { get; }

        /// <summary>
        /// Constructor
        /// </summary>

        public DevicePopupViewModel(ProtocolManager protocolManager)
        {
            // Cleared so SaveCommandCanExecute can return true; it is set again only when the
            // dialog closes.
            _isDialogClosed = false;
            DisplayedDevices = new ObservableCollection<DeviceViewModel>();
            // The default view is the one WPF bindings share for this collection, so the filter
            // set below applies to any list bound directly to DisplayedDevices.
            devicesView = CollectionViewSource.GetDefaultView(DisplayedDevices);

            // Keeps a row when ShowHID is true or the row is not HID; with ShowHID false, a row
            // with IsHID true is hidden while a non-HID row stays. The predicate re-runs only when
            // devicesView.Refresh is called.
            devicesView.Filter = o => {
                DeviceViewModel device = o as DeviceViewModel;
                // Non-HIDs are always shown
                return ShowHID || !device.IsHID;
            };

            NotUseableDevices = new ObservableCollection<DeviceViewModel>();

            // Save's enabled state is recomputed only when DeviceListDirty raises
            // CanExecuteChanged.
            SaveCommand = new RelayCommand(Save, SaveCommandCanExecute);
            CancelCommand = new RelayCommand(Cancel);
            InstallDriverCommand = new RelayCommand(InstallDriver);
            ShowInstallDriver = false;
            ShowUpdateDriver = false;

            RedirectionStates = new ObservableCollection<DeviceRedirectionState>
            {
                new DeviceRedirectionState()
                {
                    Location = DeviceLocation.Local,
                    Description = LocalizedStrings.DEV_USE_LOCAL_COMBO_ITEM
                },
                new DeviceRedirectionState()
                {
                    Location = DeviceLocation.Remote,
                    Description = LocalizedStrings.DEV_USE_REMOTE_COMBO_ITEM
                }
            };

            _protocolManager = protocolManager;

            // Must follow the _protocolManager assignment, because IsProtocolWSP reads that field
            // to pick the string set.
            SetDriverInstallStrings();
        }

        protected ProtocolManager GetProtocolManager()
        {
            return _protocolManager;
        }

        protected override void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnLanguageChanged(sender, e);

            // Descriptions are re-read from LocalizedStrings so combo items bound to them show the
            // new language.
            RedirectionStates[0].Description = LocalizedStrings.DEV_USE_LOCAL_COMBO_ITEM;
            RedirectionStates[1].Description = LocalizedStrings.DEV_USE_REMOTE_COMBO_ITEM;
            // Same rule as PopulateDeviceList: the no-devices text when DisplayedDevices is empty,
            // otherwise the normal message.
            Message = DisplayedDevices.Count == 0 ? LocalizedStrings.NO_USB_DEVICES_DETECTED : LocalizedStrings.DEVICE_REDIRECT_DIALOG_MESSAGE;

            SetDriverInstallStrings();
        }

        private bool IsProtocolWSP()
        {
            // True only when Name is non-null and equals "DCV" under an ordinal, case-sensitive
            // comparison; a null protocol manager or null name gives false.
            return _protocolManager?.Name != null && _protocolManager.Name.Equals("DCV");
        }

        private void SetDriverInstallStrings()
        {
            // Both branches fill the same five properties, so the view binds to one set whatever
            // the protocol; the "DCV" branch uses INSTALL_DRIVER for both the button and the
            // title.
            if (IsProtocolWSP())
            {
                DriverInstallBtnTxt = LocalizedStrings.INSTALL_DRIVER;
                DriverInstallMsgTxt_1 = LocalizedStrings.INSTALL_DRIVER_1;
                DriverInstallMsgTxt_2 = LocalizedStrings.INSTALL_DRIVER_2;
                DriverInstallMsgTxt_3 = LocalizedStrings.INSTALL_DRIVER_3;
                DriverInstallTitleTxt = LocalizedStrings.INSTALL_DRIVER;
            }
            else
            {
                DriverInstallBtnTxt = LocalizedStrings.INSTALL_DEVICE_DRIVER_NOW;
                DriverInstallMsgTxt_1 = LocalizedStrings.INSTALL_DEVICE_DRIVER_1;
                DriverInstallMsgTxt_2 = LocalizedStrings.INSTALL_DEVICE_DRIVER_2;
                DriverInstallMsgTxt_3 = LocalizedStrings.INSTALL_DEVICE_DRIVER_3;
                DriverInstallTitleTxt = LocalizedStrings.DEVICE_NEEDS_DRIVER;
            }
        }

        /// <summary>
        /// The DTO list from the latest PopulateDeviceList; SaveCommandCanExecute compares rows
        /// against it, and Save stays disabled while it is null.
        /// </summary>
        private List<DeviceRedirectionDTO> _rawDeviceList { get; set; }

        public bool ShowInstallDriver
        {
            get => _showInstallDriver;
            set => SetProperty(ref _showInstallDriver, value);
        }

        public bool ShowUpdateDriver
        {
            get => _showUpdateDriver;
            set => SetProperty(ref _showUpdateDriver, value);
        }

        public bool ShowRememberDeviceState
        {
            get => _showRememberDeviceState;
            set => SetProperty(ref _showRememberDeviceState, value);
        }

        public bool ShowHID
        {
            get => _showHID;
            set 
            { 
                // Refresh re-runs the filter on every set, even when the value did not change.
                SetProperty(ref _showHID, value); 
                // Update filter view
                devicesView.Refresh();
            }
        }
        
        public bool RememberDevicesState
        {
            get => _rememberDevicesState;
            set
            {
                // IsChanged is derived from this value, so its change notification has to be
                // raised here by hand.
                SetProperty(ref _rememberDevicesState, value);
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public bool IsChanged
        {
            // True while the checkbox differs from the baseline; row location changes have no
            // effect on it.
            get => _initialRememberDevicesState != RememberDevicesState;
        }

        public string Message
        {
            get => _message;
            set { SetProperty(ref _message, value); }
        }

        public string DriverInstallBtnTxt
        {
            get => _driverInstallBtnTxt;
            set { SetProperty(ref _driverInstallBtnTxt, value); }
        }

        public string DriverInstallMsgTxt_1
        {
            get => _driverInstallMsgTxt_1;
            set { SetProperty(ref _driverInstallMsgTxt_1, value); }
        }

        public string DriverInstallMsgTxt_2
        {
            get => _driverInstallMsgTxt_2;
            set { SetProperty(ref _driverInstallMsgTxt_2, value); }
        }

        public string DriverInstallMsgTxt_3
        {
            get => _driverInstallMsgTxt_3;
            set { SetProperty(ref _driverInstallMsgTxt_3, value); }
        }

        public string DriverInstallTitleTxt
        {
            get => _driverInstallTitleTxt;
            set { SetProperty(ref _driverInstallTitleTxt, value); }
        }

        /// <summary>
        /// Set when the dialog closes, so SaveCommandCanExecute returns false from then on.
        /// </summary>
        private bool _isDialogClosed { get; set; }

        /// <summary>
        /// Gets a string for the modeless window's Title property
        /// </summary>
        public override string DialogTitle
        {
            get
            {
                return LocalizedStrings.DEVICE_REDIRECT_DIALOG_TITLE;
            }
        }

        public void PopulateDeviceList(List<DeviceRedirectionDTO> deviceList)
        {
            // Both lists are cleared first, so each call replaces the previous contents rather
            // than appending to them.
            DisplayedDevices.Clear();
            NotUseableDevices.Clear();

            _rawDeviceList = deviceList;

            foreach (DeviceRedirectionDTO deviceRedirectionDTO in deviceList)
            {
                // Type and DeviceId are assigned before Location, so for a Remote Display device
                // the Location setter already runs UseExclusive here. That turns Display rows
                // added earlier in this loop to Local, and the setter also calls DeviceListDirty
                // for each row. The copy button shows only when the device is Disabled and has a
                // FilterString; for example, Disabled true with a null FilterString keeps it
                // hidden.
                var newDeviceVm = new DeviceViewModel(this)
                {
                    Name = deviceRedirectionDTO.DeviceFriendlyName,
                    Type = deviceRedirectionDTO.DeviceType,
                    DeviceId = deviceRedirectionDTO.DeviceUniqueID,
                    Location = deviceRedirectionDTO.DeviceRedirectToRemote ? DeviceLocation.Remote : DeviceLocation.Local,
                    IconPath = GetIconPath(deviceRedirectionDTO.DeviceType),
                    Disabled = deviceRedirectionDTO.Disabled,
                    IsHID = deviceRedirectionDTO.IsHID,
                    FilterButtonVisibility = deviceRedirectionDTO.Disabled && deviceRedirectionDTO.FilterString != null,
                    FilterString = deviceRedirectionDTO.FilterString
                };

                // Useable alone decides which list a device joins.
                if (deviceRedirectionDTO.Useable)
                {
                    DisplayedDevices.Add(newDeviceVm);
                }
                else
                {
                    NotUseableDevices.Add(newDeviceVm);
                }
            }

            Message = DisplayedDevices.Count == 0 ? LocalizedStrings.NO_USB_DEVICES_DETECTED : LocalizedStrings.DEVICE_REDIRECT_DIALOG_MESSAGE;
            // Raises CanExecuteChanged now that _rawDeviceList holds the new baseline.
            DeviceListDirty();
        }

        public void DeviceListDirty()
        {
            // Called after population and on every row Location change; it only raises
            // CanExecuteChanged, and the command then re-queries SaveCommandCanExecute.
            SaveCommand.RaiseCanExecuteChanged();
        }

        public void SetRememberDevicesStateProperty(bool rememberDevicesState)
        {
            // The live value and the baseline get the same value, so IsChanged is false afterwards
            // and the checkbox alone does not enable Save.
            RememberDevicesState = rememberDevicesState;
            _initialRememberDevicesState = rememberDevicesState;
        }

        /// <summary>
        /// Row differences are checked before the checkbox, and the first difference found returns
        /// true; with no row change, only a checkbox change enables Save.
        /// </summary>
        private bool SaveCommandCanExecute() 
        {
            // save should only be possible when changes are needed
            if (_rawDeviceList == null || _isDialogClosed) 
            {
                return false;
            }

            foreach (DeviceViewModel vm in DisplayedDevices)
            {
                // Matches a row to its DTO by friendly name and unique ID. If several DTOs match,
                // the first one is used; a row with no match is skipped.
                var rawDevice = _rawDeviceList.FirstOrDefault(p =>
                                                p.DeviceFriendlyName == vm.Name &&
                                                p.DeviceUniqueID == vm.DeviceId);
                // Compares the DTO flag with the row's location. For example,
                // DeviceRedirectToRemote false while the row is now Remote gives false != true, so
                // Save is enabled.
                if (rawDevice != null &&
                    rawDevice.DeviceRedirectToRemote != (vm.Location == DeviceLocation.Remote))
                {
                    return true;
                }
            }
            
            // RememberDevicesState should always have a value, defaults as false
            if (RememberDevicesState != _initialRememberDevicesState)
            {
                return true;
            }

            return false;
        }

        public void ShowRememberDevicesStateCheckbox(bool shouldShow)
        {
            ShowRememberDeviceState = shouldShow;
        }

        public void ShowDeviceDriverInstallUi(bool shouldShow)
        {
            ShowInstallDriver = shouldShow;
        }

        public void ShowDeviceDriverUpdateUi(bool shouldShow)
        {
            ShowUpdateDriver = shouldShow;
        }

        /// <summary>
        /// Maps each device type to an icon asset path; any type without a case here returns null.
        /// </summary>
        private string GetIconPath(RedirectedDeviceType deviceType)
        {
            switch (deviceType)
            {
                case RedirectedDeviceType.Audio:
                    return "Assets/icon/device_audio.png";
                case RedirectedDeviceType.Display:
                    return "Assets/icon/device_video.png";
                case RedirectedDeviceType.Storage:
                    return "Assets/icon/device_storage.png";
                case RedirectedDeviceType.ImageDevice:
                    return "Assets/icon/device_scanner.png";
                case RedirectedDeviceType.SmartCard:
                    return "Assets/icon/device_smartcard.png";
                case RedirectedDeviceType.MiscellaneousUsbDevice:
                    return "Assets/icon/device_usb_other.png";
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Searches all of DisplayedDevices, including rows hidden by the HID filter, and leaves
        /// the row with the given deviceId unchanged. It is called from the DeviceViewModel
        /// Location setter when a Display row becomes Remote.
        /// </summary>
        public void UseExclusive(RedirectedDeviceType type, string deviceId)
        {
            // If this device is being redirected to Remote, all other devices of the same type
            // should be redirected to Local.
            var otherDisplays = DisplayedDevices.Where(d =>
                                            d.Type == type &&
                                            d.DeviceId != deviceId);
            foreach (var display in otherDisplays)
            {
                // Setting Local does not re-enter UseExclusive, since the setter calls it only for
                // Remote, but each assignment still calls DeviceListDirty.
                display.Location = DeviceLocation.Local;
            }
        }

        private void Save()
        {
            // Build the list of redirection string from the devices.
            List<DeviceRedirectionDTO> newDeviceList = new List<DeviceRedirectionDTO>();
            // Only DisplayedDevices are sent. Each DTO is filled with just the name, ID, type and
            // remote flag; no other DTO fields are set here.
            foreach (DeviceViewModel d in DisplayedDevices)
            {
                DeviceRedirectionDTO redirectionDTO = new DeviceRedirectionDTO()
                {
                    DeviceFriendlyName = d.Name,
                    DeviceUniqueID = d.DeviceId,
                    DeviceType = d.Type,
                    DeviceRedirectToRemote = d.Location == DeviceLocation.Remote
                };
                newDeviceList.Add(redirectionDTO);
            }

            // Notify Presenter
            Presenter.UpdateDevicesState(newDeviceList, RememberDevicesState);

            // Runs after the presenter call, so the dialog closes only once UpdateDevicesState
            // returns.
            CloseDialog();
            _isDialogClosed = true;
        }

        private void Cancel()
        {
            CloseDialog();
            _isDialogClosed = true;
        }

        private void InstallDriver()
        {
            CloseDialog();
            _isDialogClosed = true;
            // The dialog is closed and flagged before the presenter is asked to install the
            // driver.
            Presenter.InstallDriver();
        }
    }

    /// <summary>
    /// One choice in the location combo: a fixed Location plus a Description that raises change
    /// notification, so OnLanguageChanged can relabel it in place.
    /// </summary>
    public class DeviceRedirectionState : ObservableObject
    {
        private string _description;

        public DeviceLocation Location { get; set; }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
    }

    /// <summary>
    /// View Model for client properties
    /// </summary>
    public class DeviceViewModel : ObservableObject
    {
        /// <summary>
        /// Row state for one device; setting Location reaches back into the parent through
        /// _parentViewModel.
        /// </summary>
        private string _name;
        private string _iconPath;
        private RedirectedDeviceType _deviceTypeId;
        private DeviceLocation _location;
        private DevicePopupViewModel _parentViewModel;
        private bool _disabled;
        private bool _isHID;
        private bool _filterButtonVisibility;
        private string _filterString;
        private string _filterButtonName;
        /// <summary>
        /// Created on the first copy and reused; it restores the button label two seconds after the
        /// latest copy.
        /// </summary>
        private DispatcherTimer _buttonTextTimer;
        
        public RelayCommand FilterButtonCommand { get; }

        public DeviceViewModel(DevicePopupViewModel parentViewModel)
        {
            _parentViewModel = parentViewModel;
            FilterButtonCommand = new RelayCommand(FilterCommand);
            // The label starts as the copy text and returns to it each time the timer ticks.
            FilterButtonName = LocalizedStrings.COPY_DEVICE_DETAILS_BUTTON;
        }

        public string DeviceId { get; set; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string IconPath
        {
            get => _iconPath;
            set => SetProperty(ref _iconPath, value);
        }

        public RedirectedDeviceType Type
        {
            get => _deviceTypeId;
            set => SetProperty(ref _deviceTypeId, value);
        }

        public string FilterString
        {
            get => _filterString;
            set => SetProperty(ref _filterString, value);
        }

        public DeviceLocation Location
        {
            get => _location;
            set
            {
                // The rest of the setter runs even when the value is unchanged, so setting Remote
                // again on a Display row still forces the other Display rows to Local.
                SetProperty(ref _location, value);

                // Apply special cases
                if (value == DeviceLocation.Remote &&
                    Type == RedirectedDeviceType.Display)
                {
                    _parentViewModel.UseExclusive(Type, DeviceId);
                }

                // Every location change, including those made by UseExclusive, re-checks whether
                // Save is enabled.
                _parentViewModel.DeviceListDirty();
            }
        }

        public bool FilterButtonVisibility
        {
            get => _filterButtonVisibility;
            set => SetProperty(ref _filterButtonVisibility, value);
        }

        public bool Disabled
        {
            get => _disabled;
            set => SetProperty(ref _disabled, value);
        }

        public bool IsHID
        {
            get => _isHID;
            set => SetProperty(ref _isHID, value);
        }

        public string FilterButtonName
        {
            get => _filterButtonName;
            set => SetProperty(ref _filterButtonName, value);
        }

        private void FilterCommand()
        {
            try
            {
                // Clipboard.SetText throws ArgumentNullException for a null FilterString, which
                // skips the label change and the timer below.
                Clipboard.SetText(FilterString);
                FilterButtonName = LocalizedStrings.COPIED;
                // Stopping first restarts the countdown, so with clicks at 0 s and 1.5 s the label
                // reverts at 3.5 s, not at 2 s.
                _buttonTextTimer?.Stop();
                if (_buttonTextTimer == null)
                {
                    _buttonTextTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                    // Attached only once because the timer is created only once; the handler stops
                    // the timer so it ticks a single time per copy.
                    _buttonTextTimer.Tick += (s, args) =>
                    {
                        FilterButtonName = LocalizedStrings.COPY_DEVICE_DETAILS_BUTTON;
                        _buttonTextTimer.Stop();
                    };
                }
                _buttonTextTimer.Start();
            }
            catch (ArgumentNullException ex)
            {
                // Only the null-text case is caught here; other exception types are not handled in
                // this method.
                Log.Warning("Clipboard is empty", ex);
            }
        }
    }
}
