namespace WorkSpacesClient.Common.Infrastructure
{
    /// <summary>
    /// The identity of this client device and build, as reported to the streaming host.
    /// </summary>
    public interface IDevice
    {
        string GetDeviceUUID();
        string ProductVersion { get; }
        string Platform { get; }
        string HostOSVersion { get; }
    }
}
