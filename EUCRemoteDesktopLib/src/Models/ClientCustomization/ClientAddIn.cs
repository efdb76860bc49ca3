/*
 * Holds one client add-in record: its identifiers, name, type and URL, the browsers it supports,
 * how it launches and closes, and whether it runs in an embedded browser.
 */
namespace EUCRemoteDesktopLib.Models.ClientCustomization
{
    public class ClientAddIn
    {
        public string AddInId { get; set; } = null!;
        public string ResourceId { get; set; } = null!;
        public string Name { get; set; } = null!;
        public AddInType AddInType { get; set; }
        public string Url { get; set; } = null!;
        public string? Description { get; set; }

        public List<BrowserType> SupportedBrowsers { get; set; } = null!;
        public AutoLaunch AutoLaunch { get; set; }
        public AutoClose AutoClose { get; set; }
        public bool UseEmbeddedBrowser { get; set; }
    }
}
