/*
 * Asynchronously maps an alias to a region key, with cancellation.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public interface IDomainResolver
    {
        Task<string> ResolveRegionKeyAsync(string alias, CancellationToken cancellationToken);
    }
}
