using System;

namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Default log type classifier - DCV / DcvRdpLoader → "dcv", Client → "client".
/// </summary>
public sealed class DefaultLogTypeClassifier : ILogTypeClassifier
{
    public string? Classify(string fileName)
    {
        // Match file names case-insensitively for DCV / DcvRdpLoader
        if (fileName.Contains("DCV", StringComparison.OrdinalIgnoreCase) ||
            fileName.Contains("DcvRdpLoader", StringComparison.OrdinalIgnoreCase))
        {
            return "dcv";
        }

        // Match file names case-insensitively for Client
        if (fileName.Contains("Client", StringComparison.OrdinalIgnoreCase))
        {
            return "client";
        }

        // Null means unclassified; callers count such files as FilesSkippedUnclassified.
        return null;
    }
}
