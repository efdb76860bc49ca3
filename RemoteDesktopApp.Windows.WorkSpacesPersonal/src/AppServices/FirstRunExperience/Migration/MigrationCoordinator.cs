using System.Threading.Tasks;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration;

/// <summary>
/// Orchestrates the first-run migration of registration data from
/// the WorkSpaces Classic file formats (<c>RegistrationList.json</c>,
/// <c>UserSettings.json</c>) into the Personal-only schema consumed by
/// the new registration flow.
/// <para>
/// Each underlying migrator is responsible for its own "should I run?"
/// check and its own destination write — this coordinator simply drives
/// them in a safe sequence and logs at the boundary. Individual failures
/// are swallowed (and logged) so a bad migrator does not abort the others;
/// subsequent runs re-evaluate each migrator's idempotency check.
/// </para>
/// </summary>
public class MigrationCoordinator : IMigrationCoordinator
{
    private readonly IRegistrationListMigrator _registrationListMigrator;
    private readonly ISettingsMigrator _settingsMigrator;
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new <see cref="MigrationCoordinator"/>.
    /// </summary>
    /// <param name="registrationListMigrator">Migrator for <c>RegistrationList.json</c>.</param>
    /// <param name="settingsMigrator">Migrator for <c>UserSettings.json</c>.</param>
    /// <param name="logger">Logger.</param>
    public MigrationCoordinator(
        IRegistrationListMigrator registrationListMigrator,
        ISettingsMigrator settingsMigrator,
        ILogger logger)
    {
        ThrowIf.Argument.IsNull(registrationListMigrator, nameof(registrationListMigrator));
        ThrowIf.Argument.IsNull(settingsMigrator, nameof(settingsMigrator));
        ThrowIf.Argument.IsNull(logger, nameof(logger));

        _registrationListMigrator = registrationListMigrator;
        _settingsMigrator = settingsMigrator;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task MigrateIfNeededAsync()
    {
        // Runs in sequence, registration list first; a failure in one is logged and the next still
        // runs.
        await RunSafelyAsync(nameof(RegistrationListMigrator), _registrationListMigrator.MigrateIfNeededAsync)
            .ConfigureAwait(false);
        await RunSafelyAsync(nameof(SettingsMigrator), _settingsMigrator.MigrateIfNeededAsync)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Only the exception message is logged, not the stack trace.
    /// </summary>
    private async Task RunSafelyAsync(string name, System.Func<Task> migrate)
    {
        try
        {
            await migrate().ConfigureAwait(false);
        }
        catch (System.Exception ex)
        {
            // Swallow individual-migrator failures so one broken migrator
            // does not abort the sequence and crash App.OnStartup. The
            // underlying migrators already handle their own reader errors,
            // so this catch only covers exceptions they do not swallow
            // (e.g. destination IO under locked-down policies).
            _logger.Error("[MigrationCoordinator] {Name} threw: {Message}", name, ex.Message);
        }
    }
}
