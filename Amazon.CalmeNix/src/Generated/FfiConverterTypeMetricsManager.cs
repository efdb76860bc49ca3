/*
 * Passes a MetricsManager across the boundary as a raw pointer: Lower gets the pointer through the
 * object's CallWithPointer, Lift wraps a received pointer in a new MetricsManager, and Read and
 * Write carry the pointer as a 64-bit long.
 */
using System;

namespace Amazon.CalmeNix.Generated;


class FfiConverterTypeMetricsManager: FfiConverter<MetricsManager, nint> {
    public static FfiConverterTypeMetricsManager INSTANCE = new FfiConverterTypeMetricsManager();

    public override nint Lower(MetricsManager value) {
        return value.CallWithPointer((thisPtr) => {
            return thisPtr;
        });
    }

    public override MetricsManager Lift(nint value) {
        return new MetricsManager(value);
    }

    public override MetricsManager Read(BigEndianStream stream) {
        return Lift(new IntPtr(stream.ReadLong()));
    }

    public override int AllocationSize(MetricsManager value) {
        // This is eight bytes because Write stores the pointer with WriteLong, a 64-bit value.
        return 8;
    }

    public override void Write(MetricsManager value, BigEndianStream stream) {
        stream.WriteLong(Lower(value).ToInt64());
    }
}
