using System.Runtime.Versioning;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using WinForms = System.Windows.Forms;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels
{
    /// <summary>
    /// Captures the auth code / username / smartcard selection out of the embedded browser.
    /// </summary>
    public record WebViewAuthResult(string AuthCode, string username, bool UsedSmartCard = false);

}
