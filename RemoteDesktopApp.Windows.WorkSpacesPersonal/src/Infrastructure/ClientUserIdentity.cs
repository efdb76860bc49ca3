/*
 * Supplies a per-installation client user id, kept as a GUID string in a file under the app data
 * folder and cached in memory after the first call. GetClientUserId uses double-checked locking on
 * _gate over the volatile cache, so ReadOrCreate runs once per instance. A missing, unreadable or
 * non-GUID file leads to a fresh GUID being generated and written. A failed write is only logged,
 * so that id lasts for this instance and a later instance may generate a different one.
 */
using System;
using System.IO;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Generated;
using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Default <see cref="IClientUserIdentity"/>.
/// </summary>
internal sealed class ClientUserIdentity : IClientUserIdentity
{
    private const string ClientUserIdFileName = ".client_user_id";

    private readonly string _filePath;
    private readonly ILogger? _logger;
    private readonly object _gate = new();
    /// <summary>
    /// Volatile so a thread reading the cache outside the lock sees a value published by another
    /// thread inside it.
    /// </summary>
    private volatile string? _cached;

    public ClientUserIdentity(string appDataFolder, ILogger? logger = null, string fileName = ClientUserIdFileName)
    {
        _filePath = Path.Combine(appDataFolder, fileName);
        _logger   = logger;
    }

    public string GetClientUserId()
    {
        if (_cached != null)
        {
            return _cached;
        }

        lock (_gate)
        {
            // Another thread may have filled the cache while this one waited on the lock; without
            // this second check two different ids could be generated.
            if (_cached != null)
            {
                return _cached;
            }

            _cached = ReadOrCreate();
            return _cached;
        }
    }

    private string ReadOrCreate()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                // Trim drops a trailing newline or spaces so an edited file still parses; the
                // trimmed text is what gets returned.
                var stored = File.ReadAllText(_filePath).Trim();
                if (Guid.TryParse(stored, out _))
                {
                    return stored;
                }

                _logger?.Warning("[ClientUserIdentity] Stored client id is malformed; regenerating.");
            }
        }
        catch (Exception ex)
        {
            _logger?.Warning("[ClientUserIdentity] Failed to read client id file: {Error}", ex.Message);
        }

        // Reached when the file is missing, malformed or could not be read.
        return Create();
    }

    private string Create()
    {
        var id = Guid.NewGuid().ToString();
        try
        {
            var directory = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Overwrites any malformed content with the new id.
            File.WriteAllText(_filePath, id);
        }
        catch (Exception ex)
        {
            _logger?.Warning("[ClientUserIdentity] Failed to persist client id file: {Error}", ex.Message);
        }

        return id;
    }
}
