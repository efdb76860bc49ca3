/*
 * Catalog for one fleet: its name and type, an optional application list, and three feature flags
 * that stay false unless set.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class CatalogModel
    {
        public List<Application>? Applications { get; set; }
        public string FleetName { get; set; } = null!;
        public string FleetType { get; set; } = null!;
        public bool DynamicApplicationCatalogEnabled { get; set; } = false;
        public bool LifecycleHooksEnabled { get; set; } = false;
        public bool DesktopViewEnabled { get; set; } = false;
    }
}
