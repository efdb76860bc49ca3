namespace Amazon.CalmeNix.LogUploader;

using System.Net;

/// <summary>
/// Abstraction over the diagnostic file publisher for testability.
/// </summary>
internal interface IDiagnosticPublisher : IDisposable
{
    /// <summary>
    /// The optional logTypeOverride replaces the default log type for one call.
    /// </summary>
    Task<HttpStatusCode> PublishFileAsync(string filePath, CancellationToken cancellationToken, string? logTypeOverride = null);
    void ResetEndpoint();
    /// <summary>
    /// The diagnostics endpoint URL the last presigned-URL round was answered by; null until one
    /// answers and after ResetEndpoint.
    /// </summary>
    string? CurrentEndpoint { get; }
}
