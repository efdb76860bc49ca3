/*
 * Serializes a key-value pair of strings for EnrichmentProperty, writing key then value to a
 * big-endian stream and reading them back in the same order. AllocationSize adds the two string
 * sizes.
 */
namespace Amazon.CalmeNix.Generated;

internal class FfiConverterTypeEnrichmentProperty: FfiConverterRustBuffer<EnrichmentProperty> {
    public static FfiConverterTypeEnrichmentProperty INSTANCE = new FfiConverterTypeEnrichmentProperty();

    public override EnrichmentProperty Read(BigEndianStream stream) {
        // Key must be read before value to match the order Write uses.
        return new EnrichmentProperty(
            key: FfiConverterString.INSTANCE.Read(stream),
            value: FfiConverterString.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(EnrichmentProperty value) {
        return (
            FfiConverterString.INSTANCE.AllocationSize(value.key) +
            FfiConverterString.INSTANCE.AllocationSize(value.value)
        );
    }

    public override void Write(EnrichmentProperty value, BigEndianStream stream) {
        FfiConverterString.INSTANCE.Write(value.key, stream);
        FfiConverterString.INSTANCE.Write(value.value, stream);
    }
}
