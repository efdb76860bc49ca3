/*
 * Runs a script in a web view asynchronously and returns its result as a string.
 */
using System.Threading.Tasks;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

public interface IWebView
{
    Task<string> ExecuteScriptAsync(string script);
}
