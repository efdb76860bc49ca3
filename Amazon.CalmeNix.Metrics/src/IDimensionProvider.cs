namespace Amazon.CalmeNix.Metrics
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides static dimensions that are attached to every metric.
    /// Typical dimensions include Device, SessionId, Program, etc.
    /// </summary>
    public interface IDimensionProvider
    {
        /// <summary>
        /// Returns key-value pairs to attach as dimensions on every metric emitted.
        /// </summary>
        Dictionary<string, string> GetDimensions();
    }
}
