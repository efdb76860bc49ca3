namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration
{
    public interface IRegistrationListMigrator
    {
        Task MigrateIfNeededAsync();
    }
}
