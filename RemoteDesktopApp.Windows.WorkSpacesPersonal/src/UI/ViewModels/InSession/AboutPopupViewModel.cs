using System;
using System.Configuration;
using System.Reflection;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Utilities;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.InSession
{
    /// <summary>
    /// ViewModel for the AboutPopup.
    /// Provides data-bindable properties and display-ready formatted strings
    /// for the About popup, including client version, DCV SDK version, copyright,
    /// and legal links.
    /// </summary>
    public class AboutPopupViewModel : ViewModelBase
    {
        public string ProductName { get; private set; }

        public string VersionString { get; }

        public string ClientVersionDisplay { get; }

        public string DcvSdkVersionDisplay { get; }

        public string CopyrightLine1 { get; private set; }
        public string CopyrightLine2 { get; private set; }

        public string TermsOfServiceLabel { get; private set; }
        public string ThirdPartyNoticesLabel { get; private set; }
        public string PrivacyPolicyLabel { get; private set; }

        public string TermsOfServiceUrl { get; }
        public string ThirdPartyNoticesUrl { get; }
        public string PrivacyPolicyUrl { get; }

        public string ClientVersionLabel { get; private set; }
        public string DcvSdkVersionLabel { get; private set; }

        public AboutPopupViewModel()
        {
            // A missing ProductVersion app setting falls back to "0.0.0" rather than null, so the
            // formatting below always receives a string.
            var productVersion = ConfigurationManager.AppSettings["ProductVersion"] ?? "0.0.0";
            var dcvVersion = VersionHelper.GetDcvSdkVersion();

            ClientVersionDisplay = VersionHelper.FormatVersionWithoutBuild(productVersion) + " (Build " + GetBuildNumber() + ")";
            DcvSdkVersionDisplay = dcvVersion;

            VersionString = $"Client Version {ClientVersionDisplay}\nDCV SDK Version {DcvSdkVersionDisplay}";

            TermsOfServiceUrl = @"https://clients.vendor.example/app-terms.html";
            ThirdPartyNoticesUrl = @"https://cdn.vendor.example/Licenses/workspaces-personal/windows.html";
            PrivacyPolicyUrl = @"https://www.vendor.example/privacy/";

            RefreshLocalizedStrings();
        }

        public void RefreshLocalizedStrings()
        {
            ProductName = LocalizationManager.Instance.GetString("APP_NAME");
            // The year is taken from the local clock at refresh time and is substituted into the
            // localized format string's first placeholder.
            CopyrightLine1 = string.Format(LocalizationManager.Instance.GetString("ABOUT_COPYRIGHT_OWNER"), DateTime.Now.Year);
            CopyrightLine2 = LocalizationManager.Instance.GetString("ABOUT_ALL_RIGHTS_RESERVED");
            TermsOfServiceLabel = LocalizationManager.Instance.GetString("ABOUT_TERMS_OF_SERVICE");
            ThirdPartyNoticesLabel = LocalizationManager.Instance.GetString("ABOUT_THIRD_PARTY_NOTICES");
            PrivacyPolicyLabel = LocalizationManager.Instance.GetString("ABOUT_PRIVACY_POLICY");
            ClientVersionLabel = LocalizationManager.Instance.GetString("ABOUT_CLIENT_VERSION");
            DcvSdkVersionLabel = LocalizationManager.Instance.GetString("ABOUT_DCV_SDK_VERSION");

            // An empty property name tells WPF bindings that every property changed, so one
            // notification refreshes all labels at once.
            OnPropertyChanged(string.Empty);
        }

        private static string GetBuildNumber()
        {
            var version = Assembly.GetEntryAssembly()?.GetName().Version;
            // Returns "0" when there is no entry assembly or when the assembly has no version.
            return version?.Revision.ToString() ?? "0";
        }
    }
}
