/*
 * Pairs a string key with a string value in an immutable record.
 */
namespace Amazon.CalmeNix.Generated {
    /// <summary>
    /// Two instances are equal when both key and value match.
    /// </summary>
    public record EnrichmentProperty(string key, string value) {
    }
}
