/*
 * Keeps a capped list of recent session ids as JSON. Each append reads the file, moves the id to
 * the front with the current UTC time, trims the list and writes it back, all under _gate. Read
 * and write failures are logged and never thrown.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Recent streaming session ids, newest first, kept in session_history.json in the app data
/// folder and trimmed to the newest <c>maxEntries</c>.
/// </summary>
public sealed class SessionHistoryStore : ISessionHistoryProvider
{
    private readonly ILogger _logger;
    private readonly string _filePath;
    private readonly int _maxEntries;
    /// <summary>
    /// Serialises the read-modify-write only for callers that share this instance.
    /// </summary>
    private readonly object _gate = new();

    public SessionHistoryStore(ILogger logger, string appDataFolder, int maxEntries)
    {
        _logger = logger;
        _filePath = Path.Combine(appDataFolder, ApplicationConstants.SessionHistoryFileName);
        _maxEntries = maxEntries;
    }

    public void AppendSessionId(string sessionId)
    {
        // Blank or whitespace ids are ignored.
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            return;
        }

        lock (_gate)
        {
            var entries = Read();
            // A repeated id moves to the front with a fresh timestamp instead of appearing twice.
            // Example: with maxEntries 3, appending A to [B, A, C] gives [A, B, C].
            entries.RemoveAll(e => e.SessionId == sessionId);
            entries.Insert(0, new SessionHistoryEntry { SessionId = sessionId, Timestamp = DateTime.UtcNow });
            if (entries.Count > _maxEntries)
            {
                entries.RemoveRange(_maxEntries, entries.Count - _maxEntries);
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
                File.WriteAllText(_filePath, JsonSerializer.Serialize(entries));
            }
            catch (Exception ex)
            {
                // On a failed write the new entry is lost, because nothing is kept in memory
                // between calls.
                _logger.Warning("[SessionHistoryStore] Failed to save session history: {Error}", ex.Message);
            }
        }
    }

    public List<SessionHistoryEntry> GetRecentSessions()
    {
        lock (_gate)
        {
            return Read();
        }
    }

    private List<SessionHistoryEntry> Read()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                // The list is sorted by timestamp and capped on every read, so an oversized or
                // unordered file still yields at most maxEntries, newest first. JSON null reads as
                // an empty list.
                return (JsonSerializer.Deserialize<List<SessionHistoryEntry>>(File.ReadAllText(_filePath)) ?? new())
                    .OrderByDescending(e => e.Timestamp)
                    .Take(_maxEntries)
                    .ToList();
            }
        }
        catch (Exception ex)
        {
            // An unreadable file reads as empty, so the next append replaces it with a file
            // holding only the new entry.
            _logger.Warning("[SessionHistoryStore] Failed to read session history: {Error}", ex.Message);
        }

        return new List<SessionHistoryEntry>();
    }
}
