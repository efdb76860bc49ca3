/*
 * Holds the settings a metrics recorder needs and serializes them over a big-endian stream. These
 * include the output directory, flush and buffering limits, device and launch identifiers, an
 * optional session launch identifier and nested client information. Every field goes through the
 * converter for its type in declared order, with Read, AllocationSize and Write kept in step. The
 * nested ClientInfo is written by its own converter into the same stream, after all other fields.
 */
namespace Amazon.CalmeNix.Generated;

public record MetricsRecorderContext(
    string metricsDirectory,
    string serviceType,
    string fileNamePrefix,
    long flushIntervalSeconds,
    long maxBufferedMetrics,
    string deviceId,
    string deviceUserId,
    string appLaunchId,
    string? appSessionLaunchId,
    ClientInfo clientInfo
);
internal class FfiConverterTypeMetricsRecorderContext: FfiConverterRustBuffer<MetricsRecorderContext> {
    public static FfiConverterTypeMetricsRecorderContext INSTANCE = new FfiConverterTypeMetricsRecorderContext();

    public override MetricsRecorderContext Read(BigEndianStream stream) {
        // appSessionLaunchId is the one nullable field, so it is read through the optional-string
        // converter rather than the plain string one. That choice must match what Write uses for
        // the same field.
        return new MetricsRecorderContext(
            metricsDirectory: FfiConverterString.INSTANCE.Read(stream),
            serviceType: FfiConverterString.INSTANCE.Read(stream),
            fileNamePrefix: FfiConverterString.INSTANCE.Read(stream),
            flushIntervalSeconds: FfiConverterInt64.INSTANCE.Read(stream),
            maxBufferedMetrics: FfiConverterInt64.INSTANCE.Read(stream),
            deviceId: FfiConverterString.INSTANCE.Read(stream),
            deviceUserId: FfiConverterString.INSTANCE.Read(stream),
            appLaunchId: FfiConverterString.INSTANCE.Read(stream),
            appSessionLaunchId: FfiConverterOptionalString.INSTANCE.Read(stream),
            clientInfo: FfiConverterTypeClientInfo.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(MetricsRecorderContext value) {
        // Sums per-field sizes in Write's order, including the optional string and the whole
        // nested ClientInfo as reported by its converter. A field missing here would make the
        // total smaller than what Write emits.
        return (
            FfiConverterString.INSTANCE.AllocationSize(value.metricsDirectory) +
            FfiConverterString.INSTANCE.AllocationSize(value.serviceType) +
            FfiConverterString.INSTANCE.AllocationSize(value.fileNamePrefix) +
            FfiConverterInt64.INSTANCE.AllocationSize(value.flushIntervalSeconds) +
            FfiConverterInt64.INSTANCE.AllocationSize(value.maxBufferedMetrics) +
            FfiConverterString.INSTANCE.AllocationSize(value.deviceId) +
            FfiConverterString.INSTANCE.AllocationSize(value.deviceUserId) +
            FfiConverterString.INSTANCE.AllocationSize(value.appLaunchId) +
            FfiConverterOptionalString.INSTANCE.AllocationSize(value.appSessionLaunchId) +
            FfiConverterTypeClientInfo.INSTANCE.AllocationSize(value.clientInfo)
        );
    }

    public override void Write(MetricsRecorderContext value, BigEndianStream stream) {
        FfiConverterString.INSTANCE.Write(value.metricsDirectory, stream);
        FfiConverterString.INSTANCE.Write(value.serviceType, stream);
        FfiConverterString.INSTANCE.Write(value.fileNamePrefix, stream);
        FfiConverterInt64.INSTANCE.Write(value.flushIntervalSeconds, stream);
        FfiConverterInt64.INSTANCE.Write(value.maxBufferedMetrics, stream);
        FfiConverterString.INSTANCE.Write(value.deviceId, stream);
        FfiConverterString.INSTANCE.Write(value.deviceUserId, stream);
        FfiConverterString.INSTANCE.Write(value.appLaunchId, stream);
        FfiConverterOptionalString.INSTANCE.Write(value.appSessionLaunchId, stream);
        // ClientInfo comes last, so its bytes end the record, and Read takes it last too.
        FfiConverterTypeClientInfo.INSTANCE.Write(value.clientInfo, stream);
    }
}
