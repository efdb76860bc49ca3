/*
 * Describes how a logger is set up: directory, file prefix, minimum level, size and retention
 * limits, enrichment properties and a console flag. It moves this record across a big-endian
 * stream by handing each field to the converter for its type, so the layout is those encodings
 * joined in declared order. Read, AllocationSize and Write must list the fields in the same order
 * with the same converters.
 */
using System.Collections.Generic;

namespace Amazon.CalmeNix.Generated;

public record LoggerContext(
    string logDirectory,
    string fileNamePrefix,
    LogLevel minimumLevel,
    long fileSizeLimitBytes,
    List<EnrichmentProperty> enrichmentProperties,
    int retainedFileCountLimit,
    bool enableConsoleOutput
);
internal class FfiConverterTypeLoggerContext: FfiConverterRustBuffer<LoggerContext> {
    public static FfiConverterTypeLoggerContext INSTANCE = new FfiConverterTypeLoggerContext();

    public override LoggerContext Read(BigEndianStream stream) {
        // Unlike an all-string record, these fields differ in type. Reading them out of Write's
        // order would make each converter interpret bytes meant for another field.
        return new LoggerContext(
            logDirectory: FfiConverterString.INSTANCE.Read(stream),
            fileNamePrefix: FfiConverterString.INSTANCE.Read(stream),
            minimumLevel: FfiConverterTypeLogLevel.INSTANCE.Read(stream),
            fileSizeLimitBytes: FfiConverterInt64.INSTANCE.Read(stream),
            enrichmentProperties: FfiConverterSequenceTypeEnrichmentProperty.INSTANCE.Read(stream),
            retainedFileCountLimit: FfiConverterInt32.INSTANCE.Read(stream),
            enableConsoleOutput: FfiConverterBoolean.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(LoggerContext value) {
        // The total is the sum of each field's size as reported by the same converter Write uses.
        // Adding a field to Write without adding it here would leave the total short of the bytes
        // actually written.
        return (
            FfiConverterString.INSTANCE.AllocationSize(value.logDirectory) +
            FfiConverterString.INSTANCE.AllocationSize(value.fileNamePrefix) +
            FfiConverterTypeLogLevel.INSTANCE.AllocationSize(value.minimumLevel) +
            FfiConverterInt64.INSTANCE.AllocationSize(value.fileSizeLimitBytes) +
            FfiConverterSequenceTypeEnrichmentProperty.INSTANCE.AllocationSize(value.enrichmentProperties) +
            FfiConverterInt32.INSTANCE.AllocationSize(value.retainedFileCountLimit) +
            FfiConverterBoolean.INSTANCE.AllocationSize(value.enableConsoleOutput)
        );
    }

    public override void Write(LoggerContext value, BigEndianStream stream) {
        FfiConverterString.INSTANCE.Write(value.logDirectory, stream);
        FfiConverterString.INSTANCE.Write(value.fileNamePrefix, stream);
        FfiConverterTypeLogLevel.INSTANCE.Write(value.minimumLevel, stream);
        FfiConverterInt64.INSTANCE.Write(value.fileSizeLimitBytes, stream);
        FfiConverterSequenceTypeEnrichmentProperty.INSTANCE.Write(value.enrichmentProperties, stream);
        FfiConverterInt32.INSTANCE.Write(value.retainedFileCountLimit, stream);
        FfiConverterBoolean.INSTANCE.Write(value.enableConsoleOutput, stream);
    }
}
