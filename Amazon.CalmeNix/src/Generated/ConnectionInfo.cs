/*
 * Holds five string fields describing a connection and moves them across a big-endian stream by
 * passing each field in turn to the string converter. Read, AllocationSize and Write all visit the
 * fields in the same declared order, and the byte layout depends on that order.
 */
namespace Amazon.CalmeNix.Generated;

public record ConnectionInfo(
    string resourceId,
    string sessionId,
    string protocol,
    string transportType,
    string ipVersion
);
internal class FfiConverterTypeConnectionInfo: FfiConverterRustBuffer<ConnectionInfo> {
    public static FfiConverterTypeConnectionInfo INSTANCE = new FfiConverterTypeConnectionInfo();

    public override ConnectionInfo Read(BigEndianStream stream) {
        // Fields are read back in the exact order Write emits them. Because all five are strings,
        // a reordering here would not fail; it would silently swap values between fields.
        return new ConnectionInfo(
            resourceId: FfiConverterString.INSTANCE.Read(stream),
            sessionId: FfiConverterString.INSTANCE.Read(stream),
            protocol: FfiConverterString.INSTANCE.Read(stream),
            transportType: FfiConverterString.INSTANCE.Read(stream),
            ipVersion: FfiConverterString.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(ConnectionInfo value) {
        return (
            FfiConverterString.INSTANCE.AllocationSize(value.resourceId) +
            FfiConverterString.INSTANCE.AllocationSize(value.sessionId) +
            FfiConverterString.INSTANCE.AllocationSize(value.protocol) +
            FfiConverterString.INSTANCE.AllocationSize(value.transportType) +
            FfiConverterString.INSTANCE.AllocationSize(value.ipVersion)
        );
    }

    public override void Write(ConnectionInfo value, BigEndianStream stream) {
        FfiConverterString.INSTANCE.Write(value.resourceId, stream);
        FfiConverterString.INSTANCE.Write(value.sessionId, stream);
        FfiConverterString.INSTANCE.Write(value.protocol, stream);
        FfiConverterString.INSTANCE.Write(value.transportType, stream);
        FfiConverterString.INSTANCE.Write(value.ipVersion, stream);
    }
}
