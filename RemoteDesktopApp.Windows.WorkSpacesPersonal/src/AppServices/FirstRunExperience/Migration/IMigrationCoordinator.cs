namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration
{
    public interface IMigrationCoordinator
    {
        Task MigrateIfNeededAsync();
    }
}
