/*
 * Runs one diagnostic upload per UploadAsync call: CollectFiles walks every configured directory
 * and keeps files whose extension is listed and whose last write falls inside MaxFileAge,
 * CreateZipAsync packs them into a per-call temp zip, and UploadZipAsync asks the transport for a
 * pre-signed URL and then sends the zip, each step retrying transient failures. A reference code
 * built from the device id and the UTC time names both the temp zip and the uploaded file, and is
 * set on every returned result. Each returned result is reported to the metrics sink once, and the
 * finally block removes the temp zip however the call ends. Metrics callbacks are wrapped so they
 * cannot throw into the upload.
 */
namespace Amazon.CalmeNix.LogUploader.OnDemand;

using System.IO.Compression;

/// <summary>
/// On-demand log uploader. Collects client log files matching configured filters,
/// groups them into a single zip, and uploads via pre-signed S3 URL with retry logic.
///
/// Thread-safety: UploadAsync can be called concurrently — each call gets its own
/// temp directory, zip file, and unique upload file name (via reference code),
/// so concurrent calls do not interfere with each other.
/// </summary>
public sealed class OnDemandLogUploader : IOnDemandLogUploader
{
    /// <summary>
    /// Each of the two upload steps makes at most this many attempts, so a run sends at most three
    /// URL requests and three uploads.
    /// </summary>
    private const int MaxRetries = 3;
    /// <summary>
    /// Wait before the second attempt; it doubles for each later one, so attempts 2 and 3 wait 2000
    /// ms and 4000 ms.
    /// </summary>
    private const int BaseRetryDelayMs = 2_000;
    /// <summary>
    /// Used for every FileStream opened here: the zip output, each source file, and the zip
    /// reopened for upload.
    /// </summary>
    private const int StreamBufferSize = 81_920; // 80 KB

    private readonly OnDemandUploadConfig _config;
    private readonly IOnDemandUploadTransport _transport;
    private readonly ILogUploaderLogger _logger;
    private readonly IOnDemandMetrics _metrics;

    public OnDemandLogUploader(
        OnDemandUploadConfig config,
        IOnDemandUploadTransport transport,
        ILogUploaderLogger logger,
        IOnDemandMetrics? metrics = null)
    {
        // Validate throws ArgumentException before any field is assigned, so an invalid config
        // never produces an instance.
        config.Validate();
        _config = config;
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // A null metrics sink is replaced by the shared no-op instance, so later code never checks
        // for null.
        _metrics = metrics ?? NullOnDemandMetrics.Instance;
    }

    public async Task<OnDemandUploadResult> UploadAsync(
        IProgress<OnDemandUploadProgress>? progress,
        CancellationToken cancellationToken)
    {
        var totalStopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Computed once and reused for the upload name, the temp zip name and every returned
        // result, so the code shown to the user matches the stored file.
        var referenceCode = GenerateReferenceCode();
        // A reference code R yields the upload name diagnostic-bundle-R-zip.log and the temp file
        // diagnostic-bundle-R.zip.
        var uploadFileName = $"diagnostic-bundle-{referenceCode}-zip.log";
        // Use a per-call unique temp path to avoid file conflicts if UploadAsync is called concurrently.
        var tempZipPath = Path.Combine(
            Path.GetTempPath(),
            $"diagnostic-bundle-{referenceCode}.zip");

        // Filled from UploadZipAsync's counts; the early returns report literal zeros instead.
        int presignedUrlAttempts = 0;
        int uploadAttempts = 0;

        // Cancellation and other exceptions escape UploadAsync without a result or overall metric,
        // but the finally block still deletes the temp zip.
        try
        {
            // Phase 1: Collect eligible files
            var eligibleFiles = CollectFiles(progress, cancellationToken);

            // Finding no matching files counts as success with zero files, and no zip file is ever
            // created.
            if (eligibleFiles.Count == 0)
            {
                _logger.Info("[OnDemand] No eligible files found.");
                var noFilesResult = new OnDemandUploadResult
                {
                    Success = true,
                    ReferenceCode = referenceCode,
                    FilesIncluded = 0
                };
                ReportOverallMetrics(noFilesResult, totalStopwatch.Elapsed, 0, 0);
                return noFilesResult;
            }

            // Phase 2: Create zip
            var filesIncluded = await CreateZipAsync(
                tempZipPath, eligibleFiles, progress, cancellationToken).ConfigureAwait(false);

            // Files can vanish or be locked between collection and zipping; if none could be read,
            // the empty zip is not uploaded and the run fails.
            if (filesIncluded == 0)
            {
                _logger.Error("[OnDemand] All files were inaccessible during zip creation.");
                var failResult = new OnDemandUploadResult
                {
                    Success = false,
                    ReferenceCode = referenceCode,
                    FilesIncluded = 0,
                    ErrorMessage = "All files were inaccessible during zip creation."
                };
                ReportOverallMetrics(failResult, totalStopwatch.Elapsed, 0, 0);
                return failResult;
            }

            // Read after CreateZipAsync has returned, when its using declarations have disposed
            // the archive and written the central directory, so this is the final size.
            var zipSize = new FileInfo(tempZipPath).Length;

            _logger.Info($"[OnDemand] Zip created: {uploadFileName} ({filesIncluded} files, {zipSize} bytes)");

            // ProcessedFiles equals TotalFiles here because this marks the start of the upload,
            // not per-file progress.
            progress?.Report(new OnDemandUploadProgress
            {
                Phase = OnDemandUploadPhase.Uploading,
                TotalFiles = filesIncluded,
                ProcessedFiles = filesIncluded,
                TotalUploadBytes = zipSize
            });

            // Phase 3: Obtain pre-signed URL + upload with retry
            var (uploadedFileName, uploadUrlAttempts, uploadAttemptCount) =
                await UploadZipAsync(tempZipPath, uploadFileName, zipSize, cancellationToken).ConfigureAwait(false);

            presignedUrlAttempts = uploadUrlAttempts;
            uploadAttempts = uploadAttemptCount;

            // A null name means a retry loop ran out or hit a non-transient error; the details
            // were already logged inside UploadZipAsync.
            if (uploadedFileName == null)
            {
                var failResult = new OnDemandUploadResult
                {
                    Success = false,
                    ReferenceCode = referenceCode,
                    FilesIncluded = filesIncluded,
                    ZipSizeBytes = zipSize,
                    ErrorMessage = "Upload failed after retries."
                };
                ReportOverallMetrics(failResult, totalStopwatch.Elapsed, presignedUrlAttempts, uploadAttempts);
                return failResult;
            }

            _logger.Info($"[OnDemand] Upload complete: {uploadedFileName}");

            var successResult = new OnDemandUploadResult
            {
                Success = true,
                ReferenceCode = referenceCode,
                FilesIncluded = filesIncluded,
                ZipSizeBytes = zipSize
            };
            ReportOverallMetrics(successResult, totalStopwatch.Elapsed, presignedUrlAttempts, uploadAttempts);
            return successResult;
        }
        finally
        {
            // TryDeleteFile catches its own errors, so cleanup cannot replace an exception already
            // leaving the try block.
            TryDeleteFile(tempZipPath);
        }
    }

    // ---- File collection ------------------------------------------------

    private List<string> CollectFiles(
        IProgress<OnDemandUploadProgress>? progress,
        CancellationToken ct)
    {
        var collectionStopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Files last written before this UTC instant are skipped; with the default seven days, a
        // file written eight days ago is excluded.
        var cutoff = DateTime.UtcNow - _config.MaxFileAge;
        // Case-insensitive set of full paths, so a file reached through two overlapping configured
        // directories is listed once.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var eligible = new List<string>();
        int directoriesScanned = 0;
        int directoriesSkipped = 0;

        foreach (var dir in _config.LogDirectories)
        {
            ct.ThrowIfCancellationRequested();

            // A missing directory counts as skipped, not as an error, and the remaining
            // directories are still scanned.
            if (!Directory.Exists(dir.Path))
            {
                _logger.Info($"[OnDemand] Directory does not exist, skipping: {dir.Path}");
                directoriesSkipped++;
                continue;
            }

            // The enumeration is run to completion inside this try, so errors raised while
            // iterating subfolders are caught here and the directory is skipped.
            IEnumerable<string> files;
            try
            {
                // ToList forces the whole recursive walk here, so the file list is complete before
                // any filtering starts.
                files = Directory.EnumerateFiles(
                    dir.Path,
                    searchPattern: "*",
                    searchOption: SearchOption.AllDirectories).ToList();
                directoriesScanned++;
            }
            catch (Exception ex)
            {
                _logger.Error($"[OnDemand] Failed to enumerate '{dir.Path}': {ex.Message}");
                directoriesSkipped++;
                continue;
            }

            foreach (var filePath in files)
            {
                ct.ThrowIfCancellationRequested();

                var ext = Path.GetExtension(filePath);
                // Path.GetExtension includes the leading dot, matching entries like .log; the
                // default set compares case-insensitively, while a caller-supplied set uses its
                // own comparer.
                if (!_config.IncludeExtensions.Contains(ext))
                    continue;

                // Errors reading a file's metadata are logged at debug level and that file is
                // dropped without failing collection.
                try
                {
                    var fi = new FileInfo(filePath);
                    if (fi.LastWriteTimeUtc < cutoff)
                        continue;

                    // FullName gives an absolute path, which is what the dedup set and
                    // GetEntryName compare against.
                    var normalizedPath = fi.FullName;
                    if (!seen.Add(normalizedPath))
                        continue;

                    eligible.Add(normalizedPath);
                }
                catch (Exception ex)
                {
                    _logger.Debug($"[OnDemand] Could not stat '{filePath}': {ex.Message}");
                }
            }
        }

        collectionStopwatch.Stop();

        // Reported once after all directories are scanned, so the Collecting phase carries only
        // the total.
        progress?.Report(new OnDemandUploadProgress
        {
            Phase = OnDemandUploadPhase.Collecting,
            TotalFiles = eligible.Count
        });

        _logger.Info($"[OnDemand] Collected {eligible.Count} eligible files.");

        SafeReportMetric(() => _metrics.ReportCollectionCompleted(new OnDemandCollectionResult
        {
            EligibleFiles = eligible.Count,
            DirectoriesScanned = directoriesScanned,
            DirectoriesSkipped = directoriesSkipped,
            Duration = collectionStopwatch.Elapsed
        }));

        return eligible;
    }

    // ---- Zip creation ---------------------------------------------------

    private async Task<int> CreateZipAsync(
        string zipPath,
        List<string> files,
        IProgress<OnDemandUploadProgress>? progress,
        CancellationToken ct)
    {
        int filesAdded = 0;
        bool truncated = false;

        // FileMode.Create overwrites any leftover file of the same name, and FileShare.None keeps
        // other openers out while it is written.
        using var zipStream = new FileStream(
            zipPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: StreamBufferSize,
            useAsync: true);

        // The archive owns zipStream; disposing it at method exit writes the central directory and
        // closes the file, which UploadAsync relies on before measuring size.
        using var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: false);

        foreach (var filePath in files)
        {
            ct.ThrowIfCancellationRequested();

            var entryName = GetEntryName(filePath);

            try
            {
                // Opened with read, write and delete sharing so log files still held open for
                // writing by other processes can be copied.
                using var sourceStream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete,
                    bufferSize: StreamBufferSize,
                    useAsync: true);

                // The entry is created only after the source file has opened, so a file that
                // cannot be opened leaves no empty entry.
                var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
                using var entryStream = entry.Open();
                await sourceStream.CopyToAsync(entryStream, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Listed before the general catch so cancellation aborts the run instead of being
                // treated as one unreadable file.
                throw; // propagate — user requested cancel
            }
            catch (Exception ex)
            {
                _logger.Debug($"[OnDemand] Skipping file '{filePath}': {ex.Message}");
                // Continue with the rest — no single-file failure aborts the upload
                continue;
            }

            // Counted only after a completed copy, so the return value is the number of files
            // actually written.
            filesAdded++;

            progress?.Report(new OnDemandUploadProgress
            {
                Phase = OnDemandUploadPhase.Compressing,
                TotalFiles = files.Count,
                ProcessedFiles = filesAdded,
                CurrentZipSizeBytes = zipStream.Position
            });

            // Checked after each whole file, so the zip can pass the limit by the last entry: with
            // a 25 MB limit and 24 MB written, a 5 MB compressed entry ends near 29 MB before
            // stopping.
            if (zipStream.Position >= _config.MaxZipSizeBytes)
            {
                _logger.Info($"[OnDemand] Zip size limit reached ({zipStream.Position} bytes). Stopping.");
                truncated = true;
                break;
            }
        }

        // A truncated zip gets a stored _manifest.txt with the limit and a count such as Files
        // included: 40 of 120, telling the reader that files were left out.
        if (truncated)
        {
            var manifestEntry = archive.CreateEntry("_manifest.txt", CompressionLevel.NoCompression);
            // Disposing the writer flushes the text and closes the entry before the archive itself
            // is disposed.
            using var writer = new StreamWriter(manifestEntry.Open());
            writer.Write($"Zip truncated: size limit of {_config.MaxZipSizeBytes} bytes reached.\n");
            writer.Write($"Files included: {filesAdded} of {files.Count}\n");
        }

        return filesAdded;
    }

    // ---- Upload with retry -----------------------------------------------

    /// <summary>
    /// Returns (uploadedFileName, presignedUrlAttempts, uploadAttempts), or (null, presignedUrlAttempts, uploadAttempts) on failure.
    /// </summary>
    private async Task<(string? uploadedFileName, int urlAttempts, int uploadAttempts)> UploadZipAsync(
        string zipPath,
        string zipFileName,
        long zipSize,
        CancellationToken ct)
    {
        // --- Step A: get pre-signed URL (with retry) ---
        string? presignedUrl = null;
        int urlAttempts = 0;

        // Retries only transient failures; a success carrying an empty URL falls through to the
        // IsTransient check like any failure.
        for (int attempt = 1; attempt <= MaxRetries; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            // The delay observes the token, so cancelling during a backoff throws
            // OperationCanceledException out of UploadAsync.
            if (attempt > 1)
                await Task.Delay(BaseRetryDelayMs * (1 << (attempt - 2)), ct).ConfigureAwait(false);

            // Set before the call so the count is right whichever way the loop exits.
            urlAttempts = attempt;
            var urlStopwatch = System.Diagnostics.Stopwatch.StartNew();
            // The upload file name, not the local temp zip name, is what the backend is asked to
            // sign.
            var urlResult = await _transport.GetPresignedUrlAsync(
                zipFileName, _config.Identity.DeviceId, _config.Identity.OrganizationName, _config.LogType, ct).ConfigureAwait(false);
            urlStopwatch.Stop();

            SafeReportMetric(() => _metrics.ReportPresignedUrlAttempt(new OnDemandPresignedUrlAttempt
            {
                Success = urlResult.Success,
                IsTransient = urlResult.IsTransient,
                HttpStatusCode = urlResult.HttpStatusCode,
                Duration = urlStopwatch.Elapsed,
                ErrorMessage = urlResult.ErrorMessage,
                AttemptNumber = attempt
            }));

            if (urlResult.Success && !string.IsNullOrEmpty(urlResult.PresignedUrl))
            {
                _logger.Debug($"[OnDemand] Got pre-signed URL (attempt {attempt})");
                presignedUrl = urlResult.PresignedUrl;
                break;
            }

            // A non-transient error stops at once and reports zero upload attempts, since no
            // upload was tried.
            if (!urlResult.IsTransient)
            {
                _logger.Error($"[OnDemand] Non-transient failure getting pre-signed URL: {urlResult.ErrorMessage}");
                return (null, urlAttempts, 0);
            }

            _logger.Error($"[OnDemand] Pre-signed URL attempt {attempt}/{MaxRetries} failed (transient): {urlResult.ErrorMessage}");
        }

        // Reached only when all URL attempts failed transiently.
        if (presignedUrl == null)
            return (null, urlAttempts, 0);

        // --- Step B: upload zip (with retry) ---
        int uploadAttempts = 0;

        // Same backoff as the URL loop, but every upload attempt reuses the one pre-signed URL
        // rather than requesting a new one.
        for (int attempt = 1; attempt <= MaxRetries; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            if (attempt > 1)
                await Task.Delay(BaseRetryDelayMs * (1 << (attempt - 2)), ct).ConfigureAwait(false);

            uploadAttempts = attempt;
            var uploadStopwatch = System.Diagnostics.Stopwatch.StartNew();

            // The zip is reopened on every attempt so each upload streams from the start; the
            // using declaration closes it at the end of each iteration.
            using var fileStream = new FileStream(
                zipPath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                bufferSize: StreamBufferSize,
                useAsync: true);

            var uploadResult = await _transport.UploadContentAsync(presignedUrl, fileStream, ct).ConfigureAwait(false);
            uploadStopwatch.Stop();

            SafeReportMetric(() => _metrics.ReportUploadAttempt(new OnDemandS3UploadAttempt
            {
                Success = uploadResult.Success,
                IsTransient = uploadResult.IsTransient,
                HttpStatusCode = uploadResult.HttpStatusCode,
                Duration = uploadStopwatch.Elapsed,
                ContentSizeBytes = zipSize,
                ErrorMessage = uploadResult.ErrorMessage,
                AttemptNumber = attempt
            }));

            // On success the signed name is returned, which UploadAsync only checks for null.
            if (uploadResult.Success)
                return (zipFileName, urlAttempts, uploadAttempts);
            if (!uploadResult.IsTransient)
            {
                _logger.Error($"[OnDemand] Non-transient S3 upload failure: {uploadResult.ErrorMessage}");
                return (null, urlAttempts, uploadAttempts);
            }

            _logger.Error($"[OnDemand] S3 upload attempt {attempt}/{MaxRetries} failed (transient): {uploadResult.ErrorMessage}");
        }

        // Reached only when every upload attempt failed transiently.
        return (null, urlAttempts, uploadAttempts);
    }

    // ---- Helpers ---------------------------------------------------------

    private string GenerateReferenceCode()
    {
        // Only the text before the first hyphen of DeviceId is used; a DeviceId with no hyphen is
        // used whole.
        var devicePrefix = _config.Identity.DeviceId.Split('-')[0];
        // Millisecond-resolution UTC time in compact form, so codes from one device differ between
        // calls made in different milliseconds.
        var timestamp = DateTime.UtcNow.ToString("yyyyMMddTHHmmssfffZ");
        return $"{devicePrefix}-{timestamp}";
    }

    /// <summary>
    /// Keeps the path relative to the first configured directory containing the file, so the zip
    /// mirrors subfolders; a file under none of them keeps only its name.
    /// </summary>
    private string GetEntryName(string filePath)
    {
        foreach (var dir in _config.LogDirectories)
        {
            // Appending a separator stops a directory named logs from matching a file under a
            // sibling directory named logs2.
            var normalizedDir = dir.Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Case-insensitive like the collection dedup; with directory logs and file
            // logs/app/a.log, the entry becomes app/a.log with forward slashes as zip entry names
            // use.
            if (filePath.StartsWith(normalizedDir, StringComparison.OrdinalIgnoreCase))
                return filePath[normalizedDir.Length..].Replace('\\', '/');
        }
        return Path.GetFileName(filePath);
    }

    private void TryDeleteFile(string path)
    {
        // A missing file is not an error, and delete failures are only logged, so this method
        // never throws.
        try { if (File.Exists(path)) File.Delete(path); }
        catch (Exception ex) { _logger.Debug($"[OnDemand] Could not delete temp file '{path}': {ex.Message}"); }
    }

    /// <summary>
    /// Copies the result into a metrics payload together with the elapsed time and attempt counts,
    /// sent through SafeReportMetric.
    /// </summary>
    private void ReportOverallMetrics(
        OnDemandUploadResult result,
        TimeSpan duration,
        int urlAttempts,
        int uploadAttempts)
    {
        SafeReportMetric(() => _metrics.ReportUploadCompleted(new OnDemandUploadMetricResult
        {
            Success = result.Success,
            ReferenceCode = result.ReferenceCode,
            FilesIncluded = result.FilesIncluded,
            ZipSizeBytes = result.ZipSizeBytes,
            Duration = duration,
            ErrorMessage = result.ErrorMessage,
            PresignedUrlAttempts = urlAttempts,
            UploadAttempts = uploadAttempts
        }));
    }

    /// <summary>
    /// Invokes a metrics callback, swallowing exceptions so a misbehaving listener
    /// can never propagate out of <see cref="UploadAsync"/> or break the upload itself.
    /// </summary>
    private void SafeReportMetric(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            // The exception is logged at debug level and the caller continues as if the report had
            // succeeded.
            _logger.Debug($"[OnDemand] Metrics callback threw: {ex.Message}");
        }
    }
}
