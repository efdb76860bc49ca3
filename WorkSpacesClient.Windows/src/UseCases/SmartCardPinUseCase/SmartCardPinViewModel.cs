/*
 * Backs the smart-card PIN screen. It holds bindable branding and IT-support fields, loads three
 * icons from the application folder at construction, and turns user actions into presenter calls
 * or URL launches. SetCobrandingAssets picks the branding source: per-device Windows branding when
 * present, otherwise the platform assets. The PIN command forwards whatever SecurePassword the
 * view last pushed in. The support URL and email commands build a URI, hand it to
 * WindowsDevice.ExecuteUrl, and log any exception instead of rethrowing.
 */
using System;
using System.IO;
using System.Security;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.WindowsCommon.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WPFHyperlinkButtonControl = WorkSpacesClient.Windows.UI.Controls.HyperlinkButtonControl;

namespace WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase;

public class SmartCardPinViewModel : WindowsViewModelBase<ISmartCardPinPresenterInput>, ISmartCardPinPresenterOutput
{
    /// <summary>
    /// Fallback logo file, looked up in the Assets folder under the application base directory when
    /// Windows branding has no logo URL.
    /// </summary>
    private const string DEFAULT_LOGO_NAME = "workspaces-branded-logo-desktop@1x.png";
    private SmartCardPinView _view;

    #region Bindings

    private string _logoPath;
    private string _itSupportUrl;
    private string _itSupportEmailAddress;
    private string _itSupportPhoneNumber;
    private BitmapImage _linkIcon;
    private BitmapImage _emailIcon;
    private BitmapImage _phoneIcon;

    #endregion

    public RelayCommand ChangeRegistrationCodeCommand { get; set; }

    public RelayCommand OpenItSupportUrlCommand { get; set; }

    public RelayCommand OpenItSupportEmailAddressCommand { get; set; }

    public ICommand PinEnteredCommand { get; private set; }

    /// <summary>
    /// Set by the view's PasswordChanged handler on each keystroke; it stays null until the user
    /// types.
    /// </summary>
    public SecureString SecurePassword { get; set; }

    public string LogoPath
    {
        get => _logoPath;
        set => SetProperty(ref _logoPath, value);
    }

    public string ItSupportUrl
    {
        get => _itSupportUrl;
        set => SetProperty(ref _itSupportUrl, value);
    }

    public string ItSupportEmailAddress
    {
        get => _itSupportEmailAddress;
        set => SetProperty(ref _itSupportEmailAddress, value);
    }

    public string ItSupportPhoneNumber
    {
        get => _itSupportPhoneNumber;
        set => SetProperty(ref _itSupportPhoneNumber, value);
    }

    public BitmapImage LinkIcon
    {
        get => _linkIcon;
        set => SetProperty(ref _linkIcon, value);
    }

    public BitmapImage EmailIcon
    {
        get => _emailIcon;
        set => SetProperty(ref _emailIcon, value);
    }

    public BitmapImage PhoneIcon
    {
        get => _phoneIcon;
        set => SetProperty(ref _phoneIcon, value);
    }

    /// <summary>
    /// Field initializers run before the constructor body, so these paths are ready when the icons
    /// are created below.
    /// </summary>
    private string LinkIconPath = Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory,
        $"Assets/icon/Link.png");

    private string EmailIconPath = Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory,
        $"Assets/icon/Email.png");

    private string PhoneIconPath = Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory,
        $"Assets/icon/Phone.png");
    
    public SmartCardPinViewModel()
    {
        ChangeRegistrationCodeCommand = new RelayCommand(ReturnToRegisterPage);
        PinEnteredCommand = new RelayCommand(OnRegisterClicked);
        OpenItSupportUrlCommand = new RelayCommand(OpenItSupportUrl);
        OpenItSupportEmailAddressCommand = new RelayCommand(OpenItSupportEmailAddress);
        // The paths are absolute, so RelativeOrAbsolute yields absolute file URIs.
        LinkIcon = new BitmapImage(new Uri(LinkIconPath, UriKind.RelativeOrAbsolute));
        EmailIcon = new BitmapImage(new Uri(EmailIconPath, UriKind.RelativeOrAbsolute));
        PhoneIcon = new BitmapImage(new Uri(PhoneIconPath, UriKind.RelativeOrAbsolute));
    }
    
    public void SetCobrandingAssets(PlatformWsAssetsDto platformWsAssets, ClientBrandingDto cobrandingDto, string legalTextViewer)
    { 
        // With Windows device branding, LogoPath is always set. The support URL and email change
        // only when non-empty, otherwise keeping earlier values, and the phone number is left
        // alone.
        if(cobrandingDto?.DeviceTypeWindows != null)
        {
            Metric.Emit(Operation.Count, MetricName.CobrandingIsCalledPerDeviceType);
            if (!string.IsNullOrEmpty(cobrandingDto.DeviceTypeWindows.LogoUrl))
            {
                LogoPath = cobrandingDto.DeviceTypeWindows.LogoUrl;
            }else
            {
                LogoPath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets"), DEFAULT_LOGO_NAME);
            }

            if (!string.IsNullOrEmpty(cobrandingDto?.DeviceTypeWindows.SupportLink))
            {
                ItSupportUrl = cobrandingDto?.DeviceTypeWindows.SupportLink;
            }
            if(!string.IsNullOrEmpty(cobrandingDto?.DeviceTypeWindows.SupportEmail))
            {
                ItSupportEmailAddress = cobrandingDto?.DeviceTypeWindows.SupportEmail;
            }
        }
        else
        {
            // The metric fires only for co-branded assets. The fields below are copied either way,
            // even when empty. platformWsAssets is dereferenced without a check, so it must be
            // non-null on this path.
            if (platformWsAssets?.IsCoBranded == true)
            {
                Metric.Emit(Operation.Count, MetricName.CobrandingIsCalledOnce);
            }
            LogoPath = platformWsAssets.WorkSpaceBrandedUrlFullPath;
            ItSupportUrl = platformWsAssets.ItSupportUrl;
            ItSupportEmailAddress = platformWsAssets.ItSupportEmailAddress;
            ItSupportPhoneNumber = platformWsAssets.ItSupportPhoneNumber;            
        }
    }

    /// <summary>
    /// Passes the current SecurePassword to the presenter; it is null if nothing was typed.
    /// </summary>
    private void OnRegisterClicked()
    {
        Presenter.EnteredPin(SecurePassword);
    }

    private void ReturnToRegisterPage()
    {
        Presenter.NavigateToRegisterUseCase();
    }

    private void OpenItSupportUrl()
    {
        try
        {
            string updatedUrl = ItSupportUrl;
            if (!Uri.IsWellFormedUriString(updatedUrl, UriKind.Absolute))
            {
                updatedUrl = Uri.EscapeUriString("http://" + updatedUrl);
            }

            WindowsDevice.ExecuteUrl(updatedUrl);
        }
        catch (Exception ex)
        {
            Log.Error("Error occurred opening IT support url", ex);
        }
    }

    private void OpenItSupportEmailAddress()
    {
        try
        {
            // The address is prefixed with mailto: and escaped; a null address yields just
            // mailto:.
            WindowsDevice.ExecuteUrl(Uri.EscapeUriString("mailto:" + ItSupportEmailAddress));
        }
        catch (Exception ex)
        {
            Log.Error("Error occurred opening IT support email address", ex);
        }
    }
}
