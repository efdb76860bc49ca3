/*
 * Keeps an in-memory list of registration rows and a default-row pointer, and stores them as one
 * indented JSON file in a per-user folder. LoadAsync reads that file once and replaces the whole
 * in-memory envelope. Each mutator then changes the rows in place and calls PersistAsync, which
 * rewrites the entire file only while SaveRegistrationList is set. Until LoadAsync runs, every
 * read and mutation works against an empty envelope. Rows are matched by registration code without
 * regard to case, and new or re-saved rows go to the front, so index 0 holds the most recent
 * insert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using Wksp = RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore
{
    /// <summary>
    /// Per-user JSON registration list at <c>%LOCALAPPDATA%\Amazon Web Services\Amazon WorkSpaces\RegistrationList.WorkSpacesPersonal.json</c>.
    ///
    /// The file stores an envelope (<see cref="RegistrationListEnvelope"/>) carrying the
    /// SchemaVersion, DefaultRegistrationCode, SaveRegistrationList master toggle, and the
    /// registration list itself.
    ///
    /// Defensive boundaries:
    /// - Every public method tolerates a missing, empty, or invalid envelope from disk by
    ///   coercing to <c>new RegistrationListEnvelope()</c>. No catch path ever re-throws.
    /// - <see cref="LoadAsync"/> validates the on-disk JSON before deserializing. Validation
    ///   failure (invalid JSON, missing envelope key, unsupported SchemaVersion, missing
    ///   per-row field) deletes the file and starts the envelope fresh. Next PersistAsync
    ///   writes a valid file on the first user mutation.
    /// - Stale DefaultRegistrationCode pointers (file valid but pointing at a row that no
    ///   longer exists) are repaired silently — fall back to row 0 or clear on empty list.
    ///   This is post-deserialization consistency fixing, not corruption handling.
    /// - <see cref="SetRememberMeAdminSettingAsync"/> and <see cref="SetClientExperiencePolicyAsync"/>
    ///   short-circuit and skip persistence when the row is missing or the requested value
    ///   matches the current value. A no-op invocation does not write to disk.
    /// </summary>
    internal class RegistrationStore : IRegistrationStore
    {
        /// <summary>
        /// Read and write both join this name to _storagePath, so a file saved under any other name
        /// is never loaded.
        /// </summary>
        private const string RegistrationListFileName = "RegistrationList.WorkSpacesPersonal.json";
        /// <summary>
        /// Both insert paths remove at most one row per insert once the count reaches this cap. A
        /// save or add at 50 rows therefore leaves 50, and a loaded file with more rows is not
        /// trimmed down to it.
        /// </summary>
        private const int MaxRecentWorkspaces = 50;

        /// <summary>
        /// The same options are used for writing and reading. Case-insensitive names help only the
        /// deserializer; ValidateEnvelopeShape uses case-sensitive TryGetProperty, so keys on disk
        /// must match the required casing exactly. IncludeFields also serializes public fields on
        /// the entities. The relaxed encoder writes non-ASCII and HTML-sensitive characters
        /// unescaped.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>
        /// JSON keys that MUST be present at the envelope level. Missing any of these is
        /// treated as envelope-shape corruption.
        /// </summary>
        private static readonly string[] RequiredEnvelopeKeys =
        {
            "SchemaVersion",
            "DefaultRegistrationCode",
            "SaveRegistrationList",
            "Registrations",
            "NextColorIndex",
        };

        /// <summary>
        /// JSON keys that MUST be present on every registration row. RegistrationCode and
        /// RegionKey must additionally be non-empty.
        /// </summary>
        private static readonly string[] RequiredRowKeys =
        {
            "RegistrationCode",
            "CustomDescription",
            "RegionKey",
            "OrgName",
            "EncryptedUsername",
            "Color",
            "LastUsed",
            "RememberMeSetting",
            "LogLevelSetting",
            "DiagnosticUploadSetting",
        };

        /// <summary>
        /// Holds only the directory; the file name is appended on each read and write. The default
        /// path ends with a separator.
        /// </summary>
        private readonly string _storagePath;
        private readonly Amazon.CalmeNix.ILogger? _logger;
        /// <summary>
        /// Starts empty, so HasSavedCodes is false and lookups return null before LoadAsync.
        /// LoadAsync swaps in a new instance, and the mutators edit this one in place.
        /// </summary>
        private RegistrationListEnvelope _envelope = new();

        /// <summary>
        /// A null storagePath falls back to the per-user local application data folder. The logger
        /// is optional, and every log call uses ?. so a null logger just silences errors.
        /// </summary>
        public RegistrationStore(string? storagePath = null, Amazon.CalmeNix.ILogger? logger = null)
        {
            _storagePath = storagePath ?? GetDefaultStoragePath();
            _logger = logger;
        }

        /// <summary>
        /// Counts in-memory rows, so it reflects changes that were not written to disk because
        /// SaveRegistrationList is off.
        /// </summary>
        public bool HasSavedCodes => _envelope.Registrations.Count > 0;

        /// <summary>
        /// Returns null when the pointer is null or empty, or when no row matches it without regard
        /// to case.
        /// </summary>
        public RegistrationCodePersistenceEntity? GetCurrentRegistration()
        {
            var defaultCode = _envelope.DefaultRegistrationCode;
            if (string.IsNullOrEmpty(defaultCode))
            {
                return null;
            }
            return _envelope.Registrations.FirstOrDefault(r =>
                r.RegistrationCode.Equals(defaultCode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Wraps the live list without copying it, so callers see later inserts and removals but
        /// cannot change the list through this view.
        /// </summary>
        public IReadOnlyList<RegistrationCodePersistenceEntity> GetRegistrationList() =>
            _envelope.Registrations.AsReadOnly();

        /// <summary>
        /// A null result (missing, unreadable or discarded file) becomes a fresh envelope. Nothing
        /// is written here, so a deleted file reappears only after the next persisted mutation.
        /// </summary>
        public async Task LoadAsync()
        {
            _envelope = await ReadEnvelopeAsync().ConfigureAwait(false) ?? new RegistrationListEnvelope();
        }

        /// <summary>
        /// Upserts a row, moves it to the front and makes it the default. Example: with rows [A, B,
        /// C] and default C, saving B gives [B, A, C] with default B and a new LastUsed on B.
        /// </summary>
        public async Task SaveRegistrationCodeAsync(string regCode, string regionKey, string orgName, string? customDescription = null)
        {
            var existing = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));

            RegistrationCodePersistenceEntity row;
            if (existing != null)
            {
                // The row is taken out before the shared Insert(0, …) below, so it appears exactly
                // once, at the front.
                _envelope.Registrations.Remove(existing);
                existing.RegionKey = regionKey;
                existing.OrgName = orgName;
                // A null description keeps the current label; an empty string replaces it.
                if (customDescription != null)
                {
                    existing.CustomDescription = customDescription;
                }
                // Only rows with no color take a new one, and that advances the shared palette
                // index.
                if (string.IsNullOrEmpty(existing.Color))
                {
                    existing.Color = PickNextColor();
                }
                row = existing;
            }
            else
            {
                // At the cap, the tail row is dropped even if it is the default. The pointer is
                // then set to the new row below, so it never names the dropped row.
                if (_envelope.Registrations.Count >= MaxRecentWorkspaces)
                {
                    _envelope.Registrations.RemoveAt(_envelope.Registrations.Count - 1);
                }
                // New rows start with remember-me allowed by admin but locally off, and log level
                // allowed with a local WithPii value.
                row = new RegistrationCodePersistenceEntity
                {
                    RegistrationCode = regCode,
                    RegionKey = regionKey,
                    OrgName = orgName,
                    CustomDescription = customDescription,
                    Color = PickNextColor(),
                    RememberMeSetting = new DirectorySettingPersistenceEntity<bool>()
                    {
                        AdminSetting = true,
                        LocalSetting = false
                    },
                    LogLevelSetting = new DirectorySettingPersistenceEntity<int>()
                    {
                        AdminSetting = true,
                        LocalSetting = (int)Amazon.CalmeNix.Attributes.RedactionLogLevel.WithPii
                    },
                    DiagnosticUploadSetting = new AutoLogUploadPersistenceEntity(),
                };
            }
            // Both branches stamp the UTC time here, so an update also counts as a use.
            row.LastUsed = DateTime.UtcNow;
            _envelope.Registrations.Insert(0, row);
            _envelope.DefaultRegistrationCode = row.RegistrationCode;

            await PersistAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds a row without making it default, unless no default exists yet. A duplicate code
        /// returns before any change or write, leaving the existing row untouched.
        /// </summary>
        public async Task AddRegistrationAsync(string regCode, string regionKey, string orgName, string? customDescription = null)
        {
            if (_envelope.Registrations.FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return;
            }

            // Evicts the last row that is not the default, so the default survives. Example: 50
            // rows with the default last, then row 49 is removed. If no row differs from the
            // default, nothing is removed.
            if (_envelope.Registrations.Count >= MaxRecentWorkspaces)
            {
                var defaultCode = _envelope.DefaultRegistrationCode;
                var evictIdx = _envelope.Registrations.FindLastIndex(
                    r => string.IsNullOrEmpty(defaultCode) ||
                         !r.RegistrationCode.Equals(defaultCode, StringComparison.OrdinalIgnoreCase));
                if (evictIdx >= 0)
                {
                    _envelope.Registrations.RemoveAt(evictIdx);
                }
            }

            var row = new RegistrationCodePersistenceEntity
            {
                RegistrationCode = regCode,
                RegionKey = regionKey,
                OrgName = orgName,
                CustomDescription = customDescription,
                Color = PickNextColor(),
                LastUsed = null,
                RememberMeSetting = new DirectorySettingPersistenceEntity<bool>()
                {
                    AdminSetting = true,
                    LocalSetting = false
                },
                LogLevelSetting = new DirectorySettingPersistenceEntity<int>()
                {
                    AdminSetting = true,
                    LocalSetting = (int)Amazon.CalmeNix.Attributes.RedactionLogLevel.WithPii
                },
                DiagnosticUploadSetting = new AutoLogUploadPersistenceEntity(),
            };
            // The row goes to the front, but the default pointer stays where it was, so index 0 is
            // not necessarily the default.
            _envelope.Registrations.Insert(0, row);

            // Only the first row added to a list with no default becomes the default.
            if (string.IsNullOrEmpty(_envelope.DefaultRegistrationCode))
            {
                _envelope.DefaultRegistrationCode = row.RegistrationCode;
            }
            await PersistAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// An unknown code returns without writing.
        /// </summary>
        public async Task RenameRegistrationAsync(string regCode, string? newDescription)
        {
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }
            // Whitespace-only or null input clears the label to null rather than storing blanks.
            row.CustomDescription = string.IsNullOrWhiteSpace(newDescription) ? null : newDescription;

            await PersistAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Removes a row. If it was the default, the new front row becomes the default, or the
        /// pointer is cleared when the list empties. Example: [A, B, C] with default A, removing A
        /// gives default B.
        /// </summary>
        public async Task RemoveRegistrationAsync(string regCode)
        {
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }

            var defaultCode = _envelope.DefaultRegistrationCode;
            var wasDefault = !string.IsNullOrEmpty(defaultCode) &&
                             defaultCode.Equals(regCode, StringComparison.OrdinalIgnoreCase);

            _envelope.Registrations.Remove(row);

            if (wasDefault)
            {
                _envelope.DefaultRegistrationCode = _envelope.Registrations.Count > 0
                    ? _envelope.Registrations[0].RegistrationCode
                    : null;
            }

            await PersistAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Looks up only the in-memory list and returns a completed task. The returned row is the
        /// live object, so changing it alters the store without persisting anything.
        /// </summary>
        public Task<RegistrationCodePersistenceEntity?> GetByCodeAsync(string regCode)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return Task.FromResult<RegistrationCodePersistenceEntity?>(null);
            }
            return Task.FromResult(_envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Null or empty codes and unknown rows return without writing. The value is stored as
        /// given.
        /// </summary>
        public async Task SetEncryptedUsernameAsync(string regCode, string encryptedUsername)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return;
            }
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }
            row.EncryptedUsername = encryptedUsername;

            await PersistAsync().ConfigureAwait(false);
        }

        public async Task SetRememberMeLocalSettingAsync(string regCode, bool enabled)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return;
            }
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }
            // The local choice is stored only while admin allows remember-me. When the setting is
            // null or admin is false, the call changes and writes nothing.
            if (row.RememberMeSetting != null && row.RememberMeSetting.AdminSetting)
            {
                row.RememberMeSetting.LocalSetting = enabled;
                await PersistAsync().ConfigureAwait(false);
            }
        }

        public async Task SetRememberMeAdminSettingAsync(string regCode, bool enabled)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return;
            }
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }
            // A missing setting is created with the requested admin value. That makes the equality
            // check below true, so the method returns without persisting; the new object exists
            // only in memory.
            row.RememberMeSetting ??= new DirectorySettingPersistenceEntity<bool>
            {
                AdminSetting = enabled,
                LocalSetting = false
            };
            if (row.RememberMeSetting.AdminSetting == enabled)
            {
                return;
            }
            row.RememberMeSetting.AdminSetting = enabled;
            // Turning admin off also drops the stored username, so a remembered user is forgotten.
            // Turning it back on restores neither the username nor the local choice.
            if (!enabled)
            {
                row.EncryptedUsername = null;
            }

            await PersistAsync().ConfigureAwait(false);
        }

        public async Task SetLogUploadAdminSettingAsync(string regCode, bool adminEnabled)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return;
            }
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }

            // There is no equality check here, so every call with a known code rewrites the file.
            row.DiagnosticUploadSetting.AutoLogUploadSetting.AdminSetting = adminEnabled;

            await PersistAsync().ConfigureAwait(false);
        }

        public async Task SetClientExperiencePolicyAsync(string regCode, string? clientExperiencePolicy)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return;
            }
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }

            // Blank input becomes null, so "", "  " and null all compare equal. The comparison is
            // ordinal and case-sensitive, so a change of case alone is written.
            var normalized = string.IsNullOrWhiteSpace(clientExperiencePolicy) ? null : clientExperiencePolicy;
            if (string.Equals(row.ClientExperiencePolicy, normalized, StringComparison.Ordinal))
            {
                return;
            }
            row.ClientExperiencePolicy = normalized;

            await PersistAsync().ConfigureAwait(false);
        }

        public async Task SetColorAsync(string regCode, string color)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return;
            }
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }

            // The color is stored verbatim and NextColorIndex is not advanced, so automatic picks
            // continue from where they were.
            row.Color = color;

            await PersistAsync().ConfigureAwait(false);
        }

        public async Task TouchLastUsedAsync(string regCode)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return;
            }
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }
            // Only the timestamp changes. The row keeps its position, unlike
            // SaveRegistrationCodeAsync, which also moves it to the front.
            row.LastUsed = DateTime.UtcNow;

            await PersistAsync().ConfigureAwait(false);
        }

        public async Task SetDefaultRegistrationAsync(string regCode)
        {
            if (string.IsNullOrEmpty(regCode))
            {
                return;
            }
            var row = _envelope.Registrations
                .FirstOrDefault(r => r.RegistrationCode.Equals(regCode, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                return;
            }
            // Stores the row's own code rather than the argument. Example: passing "abc" for a row
            // saved as "ABC" stores "ABC".
            _envelope.DefaultRegistrationCode = row.RegistrationCode;

            await PersistAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Every mutator writes through here. While SaveRegistrationList is false, changes stay in
        /// memory only, and any existing file is left as it was.
        /// </summary>
        private async Task PersistAsync()
        {
            if (!_envelope.SaveRegistrationList)
            {
                return;
            }
            await WriteEnvelopeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the color at the current index, then advances the index modulo the palette size.
        /// Example: with 8 colors and index 7, it picks color 7 and sets the index to 0. The index
        /// lives in the envelope, so it is saved with the rows.
        /// </summary>
        private string PickNextColor()
        {
            var picked = TorteRio.UI.WorkspacePalette.Pick(_envelope.NextColorIndex);
            _envelope.NextColorIndex =
                (_envelope.NextColorIndex + 1) % TorteRio.UI.WorkspacePalette.Colors.Count;
            return picked;
        }

        private static string GetDefaultStoragePath()
        {
            // Builds the per-user folder from LocalApplicationData plus two fixed subfolder names.
            ReadOnlySpan<char> path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Amazon Web Services",
                "Amazon WorkSpaces"
            );
            var separator = Path.DirectorySeparatorChar;
            // Appends one directory separator, so the default path ends with it. Later
            // Path.Combine calls accept a trailing separator.
            return string.Concat(path, new ReadOnlySpan<char>(in separator));
        }

        /// <summary>
        /// Reads and validates the envelope from disk. Returns the parsed envelope on success,
        /// or <c>null</c> on ANY of: missing file, empty file, IO error, ValidateEnvelopeShape
        /// failure, deserialize exception, or null deserialize result. Every failure category
        /// except a missing file logs an Error-level message. Corrupted files are deleted so the
        /// next PersistAsync writes a valid envelope. All branches return; no exception propagates.
        /// </summary>
        private async Task<RegistrationListEnvelope?> ReadEnvelopeAsync()
        {
            var path = Path.Combine(_storagePath, RegistrationListFileName);
            // A missing file is the normal first-run case: it is neither logged nor deleted.
            if (!File.Exists(path))
            {
                return null;
            }

            string json;
            try
            {
                // A read failure returns null but leaves the file in place, unlike the parse and
                // validation failures below, which delete it.
                json = await File.ReadAllTextAsync(path).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger?.Error("[RegistrationStore] Failed to read registration file at {Path}: {Message}", path, ex.Message);
                return null;
            }

            try
            {
                // Parsing into a JsonDocument first makes malformed text throw JsonException,
                // which the catch below routes to deletion.
                using var doc = JsonDocument.Parse(json);
                // Validation runs before deserialization because the serializer fills absent
                // properties with defaults instead of failing, so missing keys would otherwise
                // pass silently.
                if (!ValidateEnvelopeShape(doc.RootElement, path, out var failureReason))
                {
                    _logger?.Error("[RegistrationStore] Registration file at {Path} failed validation ({Reason}); discarding and starting fresh.",
                        path, failureReason);
                    TryDeleteCorruptFile(path);
                    return null;
                }

                // The same text is parsed a second time, now into the typed envelope, using the
                // shared options.
                var parsed = JsonSerializer.Deserialize<RegistrationListEnvelope>(json, JsonOptions);
                if (parsed == null)
                {
                    _logger?.Error("[RegistrationStore] Registration file at {Path} deserialized to null; discarding and starting fresh.", path);
                    TryDeleteCorruptFile(path);
                    return null;
                }

                // The repair happens only in memory. The file keeps the stale pointer until some
                // mutation persists it.
                FixUpDefaultPointer(parsed);

                return parsed;
            }
            catch (JsonException jsonEx)
            {
                _logger?.Error("[RegistrationStore] Registration file at {Path} is not valid JSON ({Message}); discarding and starting fresh.",
                    path, jsonEx.Message);
                TryDeleteCorruptFile(path);
                return null;
            }
            catch (Exception ex)
            {
                _logger?.Error("[RegistrationStore] Unexpected error loading registration file at {Path}: {Message}; discarding and starting fresh.",
                    path, ex.Message);
                TryDeleteCorruptFile(path);
                return null;
            }
        }

        /// <summary>
        /// Pre-deserialize JsonDocument gate. Walks required envelope keys and registration-row
        /// keys, verifies SchemaVersion is exactly 1, requires Registrations to be a JSON array,
        /// and requires RegistrationCode and RegionKey on each row to be present and non-whitespace.
        /// Returns false WITHOUT throwing for any malformed shape; the caller routes the file
        /// through corruption handling.
        /// </summary>
        private static bool ValidateEnvelopeShape(JsonElement root, string path, out string failureReason)
        {
            // An empty reason means success; every false return sets a specific message.
            failureReason = string.Empty;
            if (root.ValueKind != JsonValueKind.Object)
            {
                failureReason = "root is not a JSON object";
                return false;
            }

            foreach (var key in RequiredEnvelopeKeys)
            {
                // TryGetProperty is case-sensitive, so "schemaVersion" counts as missing here even
                // though the deserializer would accept it.
                if (!root.TryGetProperty(key, out _))
                {
                    failureReason = $"envelope key '{key}' missing";
                    return false;
                }
            }

            // SchemaVersion must be a JSON number that fits in an int and equals 1. For example, a
            // string "1" fails the ValueKind check.
            if (!root.TryGetProperty(nameof(RegistrationListEnvelope.SchemaVersion), out var schemaProp)
                || schemaProp.ValueKind != JsonValueKind.Number
                || !schemaProp.TryGetInt32(out var schemaVersion)
                || schemaVersion != 1)
            {
                failureReason = "unsupported SchemaVersion (expected 1)";
                return false;
            }

            if (!root.TryGetProperty(nameof(RegistrationListEnvelope.Registrations), out var listProp)
                || listProp.ValueKind != JsonValueKind.Array)
            {
                failureReason = "Registrations is not an array";
                return false;
            }

            var rowIndex = 0;
            // The first bad row stops validation with its index in the reason. An empty array
            // passes.
            foreach (var row in listProp.EnumerateArray())
            {
                if (row.ValueKind != JsonValueKind.Object)
                {
                    failureReason = $"Registrations[{rowIndex}] is not an object";
                    return false;
                }
                foreach (var key in RequiredRowKeys)
                {
                    // This checks only that each key is present, so a key set to JSON null passes,
                    // except the two checked just below.
                    if (!row.TryGetProperty(key, out _))
                    {
                        failureReason = $"Registrations[{rowIndex}] key '{key}' missing";
                        return false;
                    }
                }
                if (!IsNonEmptyJsonString(row, nameof(RegistrationCodePersistenceEntity.RegistrationCode)))
                {
                    failureReason = $"Registrations[{rowIndex}].RegistrationCode is empty";
                    return false;
                }
                if (!IsNonEmptyJsonString(row, nameof(RegistrationCodePersistenceEntity.RegionKey)))
                {
                    failureReason = $"Registrations[{rowIndex}].RegionKey is empty";
                    return false;
                }
                rowIndex++;
            }

            return true;
        }

        private static bool IsNonEmptyJsonString(JsonElement obj, string propertyName)
        {
            // Returns false for a missing property, a non-string value including JSON null, or a
            // whitespace-only string.
            return obj.TryGetProperty(propertyName, out var prop)
                && prop.ValueKind == JsonValueKind.String
                && !string.IsNullOrWhiteSpace(prop.GetString());
        }

        /// <summary>
        /// After a successful deserialize, repair stale DefaultRegistrationCode pointers. If the
        /// file's envelope references a row that doesn't exist in Registrations[] (e.g. the user
        /// manually deleted it via a text editor), fall back to Registrations[0].RegistrationCode
        /// or null on an empty list. This is silent recovery (no log) because the envelope itself
        /// is valid JSON; only the pointer is inconsistent.
        /// </summary>
        private static void FixUpDefaultPointer(RegistrationListEnvelope envelope)
        {
            // On an empty list, the pointer is cleared even if the file named a code.
            if (envelope.Registrations.Count == 0)
            {
                envelope.DefaultRegistrationCode = null;
                return;
            }

            var defaultCode = envelope.DefaultRegistrationCode;
            // A matching pointer keeps its stored casing; an empty or unmatched pointer moves to
            // the front row.
            if (string.IsNullOrEmpty(defaultCode) ||
                !envelope.Registrations.Any(r => r.RegistrationCode.Equals(defaultCode, StringComparison.OrdinalIgnoreCase)))
            {
                envelope.DefaultRegistrationCode = envelope.Registrations[0].RegistrationCode;
            }
        }

        /// <summary>
        /// Best-effort deletion of a corrupted file so the next PersistAsync writes a clean
        /// envelope. Swallows IO errors after logging; the caller proceeds with a fresh
        /// envelope regardless of whether delete succeeded.
        /// </summary>
        private void TryDeleteCorruptFile(string path)
        {
            try
            {
                // This runs only for files already judged unusable, and any failure here is logged
                // and ignored.
                File.Delete(path);
            }
            catch (Exception deleteEx)
            {
                _logger?.Error("[RegistrationStore] Failed to delete corrupted registration file at {Path}: {Message}", path, deleteEx.Message);
            }
        }

        private async Task WriteEnvelopeAsync()
        {
            // Creates the folder on first write and does nothing if it already exists. The whole
            // envelope is serialized on each call.
            Directory.CreateDirectory(_storagePath);
            var json = JsonSerializer.Serialize(_envelope, JsonOptions);
            var path = System.IO.Path.Combine(
                _storagePath,
                RegistrationListFileName
            );
            // Replaces the whole file with the new JSON rather than appending to it.
            await File.WriteAllTextAsync(path, json).ConfigureAwait(false);
        }
    }
}
