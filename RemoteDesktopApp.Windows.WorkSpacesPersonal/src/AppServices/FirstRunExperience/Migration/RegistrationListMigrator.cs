using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using WorkspacePalette = TorteRio.UI.WorkspacePalette;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration;

/// <summary>
/// One-time migrator that imports the WorkSpaces Classic
/// <c>RegistrationList.json</c> and <c>UserSettings.json</c> into the
/// Personal-only <c>RegistrationList.WorkSpacesPersonal.json</c> envelope.
/// <para>
/// Most fields are copied verbatim. The one field that gets re-derived is
/// <see cref="RegistrationCodePersistenceEntity.Color"/>: the classic
/// writer stored <c>ColorsEnum(ordinal+1).ToString()</c>, which the new
/// backend rejects because its <c>ColorsEnum</c> is packed <c>[Flags]</c>
/// and we don't want to depend on those ordinals. See
/// <see cref="WorkspacePalette"/>.
/// </para>
/// <para>
/// Destination semantics:
/// </para>
/// <list type="bullet">
/// <item><description>
/// <b>Destination</b> = <c>%LocalAppData%\Amazon Web Services\Amazon WorkSpaces\RegistrationList.WorkSpacesPersonal.json</c>.
/// Different name so the classic <c>RegistrationList.json</c> (shared with
/// WorkSpaces Classic) is never touched.
/// </description></item>
/// <item><description>
/// <b>Skip condition</b> = destination file exists. Key on destination,
/// NOT on source — a user who runs the new app before the classic app
/// must still get their source rows on their first new-app launch.
/// </description></item>
/// <item><description>
/// Envelope is always written, even when both classic files are missing.
/// The HC banner gate reads the envelope on every launch, so the file
/// acting as a "skip marker" is the dominant purpose here.
/// </description></item>
/// </list>
/// </summary>
public class RegistrationListMigrator : IRegistrationListMigrator
{
    // UnsafeRelaxedJsonEscaping matches the backend's Newtonsoft.Json behavior
    // (which writes '+' raw, unlike the .NET default of '\u002B'). It is not
    // strictly required for correctness — .NET's deserializer unescapes \u002B
    // back to '+' — but producing the file the same way our HTTP client produces
    // it keeps diffs against future backend writes trivial.
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        IncludeFields = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    private readonly ISingularityFileReader _classicReader;
    private readonly string _destinationFolder;
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new <see cref="RegistrationListMigrator"/>. The
    /// destination folder defaults to the Personal app's own
    /// <c>%LocalAppData%\Amazon Web Services\Amazon WorkSpaces\</c> directory.
    /// </summary>
    /// <param name="classicReader">Reader for classic source files. Pass an <see cref="SingularityFileReader"/> in production.</param>
    /// <param name="logger">Logger.</param>
    public RegistrationListMigrator(ISingularityFileReader classicReader, ILogger logger)
        : this(classicReader, logger, GetDefaultDestinationFolder())
    {
    }

    /// <summary>
    /// Initializes a new <see cref="RegistrationListMigrator"/> with an explicit
    /// destination folder. Used by tests to redirect writes to a temp directory.
    /// </summary>
    internal RegistrationListMigrator(ISingularityFileReader classicReader, ILogger logger, string destinationFolder)
    {
        ThrowIf.Argument.IsNull(classicReader, nameof(classicReader));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNullOrWhitespace(destinationFolder, nameof(destinationFolder));

        _classicReader = classicReader;
        _logger = logger;
        _destinationFolder = destinationFolder;
    }

    /// <inheritdoc />
    public async Task MigrateIfNeededAsync()
    {
        // The file's existence alone is the skip marker; its content is never read here, so even
        // an empty or broken file stops a re-import.
        var destinationPath = Path.Combine(_destinationFolder, "RegistrationList.WorkSpacesPersonal.json");
        if (File.Exists(destinationPath))
        {
            return;
        }

        _logger.Info("[RegistrationListMigrator] Destination file not found at {Path}; running one-time import.", destinationPath);

        List<ClassicRegistrationCodePersistenceEntity>? classicList = null;
        ClassicUserSettingsPersistenceEntity? classicSettings = null;

        try
        {
            // If the list read throws, the settings read is skipped too, and the envelope is built
            // from whatever came back before the throw.
            classicList = await _classicReader.ReadRegistrationListAsync().ConfigureAwait(false);
            classicSettings = await _classicReader.ReadUserSettingsAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Reader never throws in the current implementation, but belt-and-braces:
            // the migration must never crash the caller — we still write a skip marker.
            _logger.Error("[RegistrationListMigrator] Classic reader threw — proceeding with empty seed: {Message}", ex.Message);
        }

        // Built even when both reads return null, giving an empty envelope that still acts as the
        // skip marker.
        var envelope = BuildEnvelope(classicList, classicSettings);

        try
        {
            // Creates the folder if it is missing; an existing folder is left as it is.
            Directory.CreateDirectory(_destinationFolder);
            var json = JsonSerializer.Serialize(envelope, JsonOptions);
            // Existence alone marks the import as done, so a write that fails partway can leave a
            // file that stops future imports.
            await File.WriteAllTextAsync(destinationPath, json).ConfigureAwait(false);
            _logger.Info(
                "[RegistrationListMigrator] Destination file written: {Count} row(s), default={Default}.",
                envelope.Registrations.Count, envelope.DefaultRegistrationCode ?? "(none)");
        }
        catch (Exception ex)
        {
            // Log and continue: a failed skip-marker write means the next launch
            // will repeat the import, but it will still be a no-op-shaped result
            // (import nothing → classic data absent → empty envelope) rather than
            // a crash at the user's login-equivalent.
            _logger.Error("[RegistrationListMigrator] Failed to write destination file at {Path}: {Message}", destinationPath, ex.Message);
        }
    }

    /// <summary>
    /// Pure transform extracted so unit tests can cover the mapping logic
    /// without exercising I/O. Input rows never include registrations the
    /// classic codebase mislabeled — the envelope is built from what the
    /// classic backend gave us, re-stamped with the packed Personal
    /// palette.
    /// </summary>
    internal static RegistrationListEnvelope BuildEnvelope(
        List<ClassicRegistrationCodePersistenceEntity>? classicList,
        ClassicUserSettingsPersistenceEntity? classicSettings)
    {
        var rows = MapClassicRows(classicList);

        // Re-stamp colors deterministically. The classic writer emits "RED",
        // "BLUE", ... (ColorsEnum(ordinal+1)) which the new backend rejects
        // because our packed [Flags] enum has no member with that name. Walking
        // by row index produces stable Red, Blue, Yellow, ... assignments and
        // wraps at the palette size for users with more codes than colors.
        for (var i = 0; i < rows.Count; i++)
        {
            rows[i].Color = WorkspacePalette.Pick(i);
        }

        return new RegistrationListEnvelope
        {
            SchemaVersion = 1,
            DefaultRegistrationCode = classicSettings?.CurrentRegistration?.RegistrationCode,
            SaveRegistrationList = classicSettings?.SaveRegistrationList ?? true,
            Registrations = rows,
            NextColorIndex = rows.Count % WorkspacePalette.Colors.Count,
        };
    }

    private static List<RegistrationCodePersistenceEntity> MapClassicRows(List<ClassicRegistrationCodePersistenceEntity>? classicList)
    {
        var rows = new List<RegistrationCodePersistenceEntity>();
        if (classicList is null)
        {
            // A null list gives an empty list, never null, so the color loop and count need no
            // null checks.
            return rows;
        }

        foreach (var classic in classicList)
        {
            // Rows keep their classic order, with duplicates included, since row index decides
            // each color.
            rows.Add(MapRow(classic));
        }

        return rows;
    }

    private static RegistrationCodePersistenceEntity MapRow(ClassicRegistrationCodePersistenceEntity classic)
    {
        return new RegistrationCodePersistenceEntity
        {
            RegistrationCode = classic.RegistrationCode,
            CustomDescription = classic.CustomDescription,
            RegionKey = classic.RegionKey,
            OrgName = classic.OrgName,
            EncryptedUsername = classic.EncryptedUsername,

            // Classic has no usage tracking, so all imported rows start with
            // LastUsed = null.
            LastUsed = null,

            // Action fields copied verbatim — .NET's enum parser accepts both
            // the backend's legacy integer encoding (0, 1, 2) and the classic
            // writer's named encoding ("Remember", "Verbose") on input.
            RememberMeSetting = classic.RememberMeSetting,
            LogLevelSetting = classic.LogLevelSetting,
            DiagnosticUploadSetting = classic.DiagnosticUploadSetting,
        };
    }

    private static string GetDefaultDestinationFolder()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Amazon Web Services",
            "Amazon WorkSpaces");
    }
}
