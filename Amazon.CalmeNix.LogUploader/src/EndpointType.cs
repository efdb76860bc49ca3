namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Endpoint selection for S3 uploads.
/// </summary>
public enum EndpointType
{
    /// <summary>
    /// Only two endpoint modes exist.
    /// </summary>
    Ipv4,
    Ipv6DualStack
}
