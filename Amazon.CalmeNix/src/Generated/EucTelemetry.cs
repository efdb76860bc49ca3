/*
 * Converts telemetry enums, optional values, lists and string-to-string maps to and from a
 * big-endian byte stream for calls into native code, and exposes two static entry points into the
 * native telemetry library. Each converter has a shared INSTANCE and three matching operations:
 * AllocationSize predicts the byte count, Write emits the bytes, and Read consumes them in the
 * same order, so any layout change must touch all three together. Composite converters delegate to
 * element converters: optionals add a one-byte presence tag, and sequences and maps add a 4-byte
 * count before their items. Enums travel as their ordinal plus one.
 */
namespace Amazon.CalmeNix.Generated;

using System;
using System.Collections.Generic; // Needed for Lists
using System.Linq;
using System.Runtime.InteropServices;


    /// <summary>
    /// Encodes LogLevel as a 4-byte int holding the ordinal plus one; for example Info, ordinal 2
    /// in declaration order, goes out as 3, and a 3 read back becomes Info again.
    /// </summary>
    internal class FfiConverterTypeLogLevel: FfiConverterRustBuffer<LogLevel> {
        /// <summary>
        /// Shared instance that the optional and composite converters call; the converter keeps no
        /// per-call state.
        /// </summary>
        public static FfiConverterTypeLogLevel INSTANCE = new FfiConverterTypeLogLevel();

        public override LogLevel Read(BigEndianStream stream) {
            // Undo the plus-one shift before validating; a wire value of 0 becomes -1, which no
            // LogLevel member has, so it throws below.
            var value = stream.ReadInt() - 1;
            // Enum.IsDefined rejects any ordinal outside the declared members, so an unknown value
            // from native code fails here instead of producing an undeclared enum value.
            if (Enum.IsDefined(typeof(LogLevel), value)) {
                return (LogLevel)value;
            } else {
                throw new InternalException($"invalid enum value '{value}' in FfiConverterTypeLogLevel.Read()");
            }
        }

        public override int AllocationSize(LogLevel value)
        {
            // Fixed size that matches the single int Write emits, whatever the member.
            return 4;
        }

        public override void Write(LogLevel value, BigEndianStream stream) {
            stream.WriteInt((int)value + 1);
        }
    }



    /// <summary>
    /// Same plus-one ordinal scheme as LogLevel: Success, Error and Fault travel as 1, 2 and 3, so
    /// a wire value of 4 throws in Read.
    /// </summary>
    internal class FfiConverterTypeMetricOutcome: FfiConverterRustBuffer<MetricOutcome> {
        public static FfiConverterTypeMetricOutcome INSTANCE = new FfiConverterTypeMetricOutcome();

        public override MetricOutcome Read(BigEndianStream stream) {
            var value = stream.ReadInt() - 1;
            if (Enum.IsDefined(typeof(MetricOutcome), value)) {
                return (MetricOutcome)value;
            } else {
                throw new InternalException($"invalid enum value '{value}' in FfiConverterTypeMetricOutcome.Read()");
            }
        }

        public override int AllocationSize(MetricOutcome value)
        {
            return 4;
        }

        public override void Write(MetricOutcome value, BigEndianStream stream) {
            stream.WriteInt((int)value + 1);
        }
    }



    /// <summary>
    /// Same scheme; Counter, Timer, Gauge and Event map to 1 through 4.
    /// </summary>
    internal class FfiConverterTypeMetricType: FfiConverterRustBuffer<MetricType> {
        public static FfiConverterTypeMetricType INSTANCE = new FfiConverterTypeMetricType();

        public override MetricType Read(BigEndianStream stream) {
            var value = stream.ReadInt() - 1;
            if (Enum.IsDefined(typeof(MetricType), value)) {
                return (MetricType)value;
            } else {
                throw new InternalException($"invalid enum value '{value}' in FfiConverterTypeMetricType.Read()");
            }
        }

        public override int AllocationSize(MetricType value)
        {
            return 4;
        }

        public override void Write(MetricType value, BigEndianStream stream) {
            stream.WriteInt((int)value + 1);
        }
    }



    /// <summary>
    /// Same scheme; Count, Milliseconds, Bytes and Percent map to 1 through 4.
    /// </summary>
    internal class FfiConverterTypeMetricUnit: FfiConverterRustBuffer<MetricUnit> {
        public static FfiConverterTypeMetricUnit INSTANCE = new FfiConverterTypeMetricUnit();

        public override MetricUnit Read(BigEndianStream stream) {
            var value = stream.ReadInt() - 1;
            if (Enum.IsDefined(typeof(MetricUnit), value)) {
                return (MetricUnit)value;
            } else {
                throw new InternalException($"invalid enum value '{value}' in FfiConverterTypeMetricUnit.Read()");
            }
        }

        public override int AllocationSize(MetricUnit value)
        {
            return 4;
        }

        public override void Write(MetricUnit value, BigEndianStream stream) {
            stream.WriteInt((int)value + 1);
        }
    }






    // FfiConverterOptionalString
    // This is special because it uses C# nullable types
    internal class FfiConverterOptionalString: FfiConverterRustBuffer<string?> {
        public static FfiConverterOptionalString INSTANCE = new FfiConverterOptionalString();

        public override string? Read(BigEndianStream stream) {
            // Any non-zero tag byte counts as present, though Write only ever emits 1; a 0 tag
            // means null and no string bytes follow it.
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterString.INSTANCE.Read(stream);
        }

        public override int AllocationSize(string? value)
        {
            if (value == null) {
                return 1;
            } else {
                // One tag byte plus the encoded string; a null string costs only the tag byte.
                return 1 + FfiConverterString.INSTANCE.AllocationSize(value);
            }
        }

        public override void Write(string? value, BigEndianStream stream) {
            if (value == null) {
                stream.WriteByte(0);
            } else {
                // The tag must precede the body because Read checks it before deciding whether to
                // read a string at all.
                stream.WriteByte(1);
                FfiConverterString.INSTANCE.Write(value, stream);
            }
        }
    }



    // FfiConverterOptionalTypeLogger
    // This is special because it uses C# nullable types
    internal class FfiConverterOptionalTypeLogger: FfiConverterRustBuffer<Logger?> {
        /// <summary>
        /// Same tag-byte layout as the optional string, with the Logger body handled by
        /// FfiConverterTypeLogger.
        /// </summary>
        public static FfiConverterOptionalTypeLogger INSTANCE = new FfiConverterOptionalTypeLogger();

        public override Logger? Read(BigEndianStream stream) {
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterTypeLogger.INSTANCE.Read(stream);
        }

        public override int AllocationSize(Logger? value)
        {
            if (value == null) {
                return 1;
            } else {
                return 1 + FfiConverterTypeLogger.INSTANCE.AllocationSize(value);
            }
        }

        public override void Write(Logger? value, BigEndianStream stream) {
            if (value == null) {
                stream.WriteByte(0);
            } else {
                stream.WriteByte(1);
                FfiConverterTypeLogger.INSTANCE.Write(value, stream);
            }
        }
    }



    // FfiConverterOptionalTypeMetricsRecorder
    // This is special because it uses C# nullable types
    internal class FfiConverterOptionalTypeMetricsRecorder: FfiConverterRustBuffer<MetricsRecorder?> {
        /// <summary>
        /// Same tag-byte layout, with the MetricsRecorder body handled by
        /// FfiConverterTypeMetricsRecorder.
        /// </summary>
        public static FfiConverterOptionalTypeMetricsRecorder INSTANCE = new FfiConverterOptionalTypeMetricsRecorder();

        public override MetricsRecorder? Read(BigEndianStream stream) {
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterTypeMetricsRecorder.INSTANCE.Read(stream);
        }

        public override int AllocationSize(MetricsRecorder? value)
        {
            if (value == null) {
                return 1;
            } else {
                return 1 + FfiConverterTypeMetricsRecorder.INSTANCE.AllocationSize(value);
            }
        }

        public override void Write(MetricsRecorder? value, BigEndianStream stream) {
            if (value == null) {
                stream.WriteByte(0);
            } else {
                stream.WriteByte(1);
                FfiConverterTypeMetricsRecorder.INSTANCE.Write(value, stream);
            }
        }
    }



    // FfiConverterOptionalTypeMetricOutcome
    // This is special because it uses C# nullable types
    internal class FfiConverterOptionalTypeMetricOutcome: FfiConverterRustBuffer<MetricOutcome?> {
        /// <summary>
        /// MetricOutcome? is a nullable value type, so the enum is unwrapped with .Value before
        /// delegating; a present outcome takes 1 + 4 = 5 bytes and an absent one takes 1.
        /// </summary>
        public static FfiConverterOptionalTypeMetricOutcome INSTANCE = new FfiConverterOptionalTypeMetricOutcome();

        public override MetricOutcome? Read(BigEndianStream stream) {
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterTypeMetricOutcome.INSTANCE.Read(stream);
        }

        public override int AllocationSize(MetricOutcome? value)
        {
            if (value == null) {
                return 1;
            } else {
                return 1 + FfiConverterTypeMetricOutcome.INSTANCE.AllocationSize(value.Value);
            }
        }

        public override void Write(MetricOutcome? value, BigEndianStream stream) {
            if (value == null) {
                stream.WriteByte(0);
            } else {
                stream.WriteByte(1);
                FfiConverterTypeMetricOutcome.INSTANCE.Write(value.Value, stream);
            }
        }
    }



    // FfiConverterOptionalDictionaryStringString
    // This is special because it uses C# nullable types
    internal class FfiConverterOptionalDictionaryStringString : FfiConverterRustBuffer<Dictionary<string, string>?> {
        /// <summary>
        /// The tag byte is what keeps a null map distinct from an empty one: null is a single 0
        /// byte, while an empty map is 1 + 4 = 5 bytes, a tag and a zero count.
        /// </summary>
        public static FfiConverterOptionalDictionaryStringString INSTANCE = new FfiConverterOptionalDictionaryStringString();

        public override Dictionary<string, string>? Read(BigEndianStream stream) {
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterDictionaryStringString.INSTANCE.Read(stream);
        }

        public override int AllocationSize(Dictionary<string, string>? value)
        {
            if (value == null) {
                return 1;
            } else {
                return 1 + FfiConverterDictionaryStringString.INSTANCE.AllocationSize(value);
            }
        }

        public override void Write(Dictionary<string, string>? value, BigEndianStream stream) {
            if (value == null) {
                stream.WriteByte(0);
            } else {
                stream.WriteByte(1);
                FfiConverterDictionaryStringString.INSTANCE.Write(value, stream);
            }
        }
    }



    // FfiConverterSequenceTypeEnrichmentProperty
    internal class FfiConverterSequenceTypeEnrichmentProperty: FfiConverterRustBuffer<List<EnrichmentProperty>> {
        public static FfiConverterSequenceTypeEnrichmentProperty INSTANCE = new FfiConverterSequenceTypeEnrichmentProperty();

        public override List<EnrichmentProperty> Read(BigEndianStream stream) {
            // Layout is a 4-byte count followed by that many items in order; a negative count
            // makes the List constructor throw ArgumentOutOfRangeException.
            var length = stream.ReadInt();
            var result = new List<EnrichmentProperty>(length);
            // Element decoding is delegated to the EnrichmentProperty converter, so each item
            // consumes exactly the bytes its own Write produced.
            Func<BigEndianStream, EnrichmentProperty> readItem = FfiConverterTypeEnrichmentProperty.INSTANCE.Read;
            for (var i = 0; i < length; i++) {
                result.Add(readItem(stream));
            }
            return result;
        }

        public override int AllocationSize(List<EnrichmentProperty> value) {
            int sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }

            Func<EnrichmentProperty, int> allocationSizeFn = FfiConverterTypeEnrichmentProperty.INSTANCE.AllocationSize;

            // Enumerable.Sum over int is checked, so a total past int.MaxValue throws
            // OverflowException instead of wrapping to a wrong size.
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(List<EnrichmentProperty> value, BigEndianStream stream) {
            // A null list is written as count 0, which matches the 4 bytes AllocationSize reports
            // for null, but Read then returns an empty list rather than null.
            if (value == null) {
                stream.WriteInt(0);
                return;
            }
            stream.WriteInt(value.Count);
            Action<EnrichmentProperty, BigEndianStream> writerFn = FfiConverterTypeEnrichmentProperty.INSTANCE.Write;
            value.ForEach(item => writerFn(item, stream));
        }
    }



    // FfiConverterDictionaryStringString
    internal class FfiConverterDictionaryStringString: FfiConverterRustBuffer<Dictionary<string, string>> {
        public static FfiConverterDictionaryStringString INSTANCE = new FfiConverterDictionaryStringString();

        public override Dictionary<string, string> Read(BigEndianStream stream) {
            // Layout is a 4-byte pair count, then each key immediately followed by its value.
            int count = stream.ReadInt();
            // A negative count makes the Dictionary constructor throw ArgumentOutOfRangeException
            // before any pair is read.
            Dictionary<string, string> result = new Dictionary<string, string>(count);
            Func<BigEndianStream, string> keyReader = FfiConverterString.INSTANCE.Read;
            Func<BigEndianStream, string> valueReader = FfiConverterString.INSTANCE.Read;

            for (int i = 0; i < count; i++) {
                string key = keyReader(stream);
                string value = valueReader(stream);
                
                // Indexer assignment lets a repeated key overwrite the earlier entry instead of
                // throwing, so the result can hold fewer entries than the count; with count 2 and
                // the key "a" twice, one entry remains, holding the second value.
                result[key] = value;
            }
            

            return result;
        }


        public override int AllocationSize(Dictionary<string, string> value) {
            int sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }
            
            Func<string, int> allocationKeySizeFn = FfiConverterString.INSTANCE.AllocationSize;
            Func<string, int> allocationKValueSizeFn = FfiConverterString.INSTANCE.AllocationSize;
            
            // Each pair costs its encoded key plus its encoded value, with the same checked int
            // Sum as the sequence converter.
            var sizeForItems = value.Sum(item => allocationKeySizeFn(item.Key) + allocationKValueSizeFn(item.Value));
            return sizeForLength + sizeForItems;
        }


        public override void Write(Dictionary<string, string> value, BigEndianStream stream) {
            // Null is written as an empty map, so a null map only survives a round trip when
            // wrapped by the optional converter.
            if (value == null) {
                stream.WriteInt(0);
                return;
            }
            var count = value.Count;
            stream.WriteInt(count);

            Action<string, BigEndianStream> keySizeFn = FfiConverterString.INSTANCE.Write;
            Action<string, BigEndianStream> valueSizeFn = FfiConverterString.INSTANCE.Write;

            // Wire order follows the dictionary's enumeration order; Read does not depend on it
            // because it rebuilds entries by key.
            foreach (var kvPair in value) {
                keySizeFn(kvPair.Key, stream);
                valueSizeFn(kvPair.Value, stream);
            }
        }

    }
/// <summary>
/// Static entry points that fetch objects from the native telemetry library.
/// </summary>
public static class PeldatraCalmeNixMethods 
{
        public static Amazon.CalmeNix.Generated.LoggerFactory LoggerFactoryInstance() {
            // The native function receives the call status by reference, and the raw value that
            // RustCall returns is passed to Lift, which turns it into the managed LoggerFactory.
            return FfiConverterTypeLoggerFactory.INSTANCE.Lift(
                _UniffiHelpers.RustCall(
                (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_func_logger_factory_instance(
                    ref _status)
                ));
        }

        public static Amazon.CalmeNix.Generated.MetricsManager MetricsManagerInstance() {
            // Same call pattern as LoggerFactoryInstance, with the result lifted into a
            // MetricsManager.
            return FfiConverterTypeMetricsManager.INSTANCE.Lift(
                _UniffiHelpers.RustCall(
                (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_func_metrics_manager_instance(
                    ref _status)
                ));
        }

}    


/// <summary>
/// Implementations turn a native error buffer into the managed exception type E.
/// </summary>
internal interface CallStatusErrorHandler<E> where E: Exception {
    E Lift(RustBuffer error_buf);
}

/// <summary>
/// Sequential layout keeps length before data in memory, in declaration order, so the struct can be
/// passed to native code field for field.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
    struct ForeignBytes {
        public int length;
        public IntPtr data;
    }
