using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace Amazon.CalmeNix.Generated;
public interface IMetricsRecorder
{
    void ClearConnection();

    void EmitCounter(string @name, long @value, Dictionary<string, string> @dimensions);

    void EmitEvent(string @name, MetricOutcome? @outcome, Dictionary<string, string> @dimensions);

    void EmitGauge(string @name, double @value, MetricUnit @unit, Dictionary<string, string> @dimensions);

    void EmitTimer(string @name, double @durationMs, MetricOutcome? @outcome, Dictionary<string, string> @dimensions);

    void Flush();

    string RecorderId();

    void SetConnection(ConnectionInfo @connection);

    TimerHandle StartTimer(string @name);

}

/// <summary>
/// Wraps one native object. The `pointer` field is this wrapper's own reference, and every native
/// call receives a fresh clone of it.
/// </summary>
public class MetricsRecorder : IMetricsRecorder, IDisposable {
    protected IntPtr pointer;
    private int _wasDestroyed;
    /// <summary>
    /// Starts at 1 for the wrapper's own reference. Each in-flight call adds one, and the native
    /// object is freed only when the count reaches 0.
    /// </summary>
    private long _callCounter = 1L;

    public MetricsRecorder(IntPtr pointer) {
        this.pointer = pointer;
    }

    ~MetricsRecorder() {
        Destroy();
    }

    // Assert that the underlying Rust `Arc<T>` is freed. It is invalid to call
    // this function while other threads are using this `FFIObject` or any
    // referenced object.
    protected void FreeRustArcPtr() {
        _UniffiHelpers.RustCall((ref status) => _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_free_metricsrecorder(pointer, ref status)
        );
    }

    // Clone the underlying Rust `Arc<T>`. This increments the reference count on the Arc, and returns
    // the opaque pointer to the `Arc<T>` that should be used wherever an instance of this object is
    // passed as a function argument.
    // NOTE: For methods, you probably want to use `callWithPointer()` instead to prevent
    // race conditions with `destroy()`.
    protected IntPtr CloneRustArcPtr() {
        return _UniffiHelpers.RustCall((ref status) => _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_clone_metricsrecorder(pointer, ref status)
        );
    }

    // Ensure that the underlying Rust resources are freed. For a garbage-collected
    // language like C#, you *mostly* don't need to call this method, since there's a
    // finalizer that will call it when this object is GC-ed; the only exceptions
    // are internal-only objects, which should be manually `Destroy`-ed as soon as
    // you're done with them. Calling this method means that the underlying Rust resources
    // will be freed immediately; but garbage-collection will *still* run the finalizer on this
    // object. Both of thse facts combined means that:
    //   * Calling this method multiple times is safe.
    //   * The finalizer will still run, but won't do anything, because the internal state will
    //     have been marked to indicate that it has already been destroyed and shouldn't
    //     create any further spurious in-flight method-call sentinels.
    //   * The garbage-collector will need to collect this `FFIObject` twice before it *really*
    //     disappears.
    //   * If there are method calls in-flight, the Rust implementation will keep the underlying
    //     resources alive until those calls have returned.
    //
    // If you wish to ensure that these things happen deterministically, you can
    // call `object.Dispose()` directly, to trigger immediate cleanup of the Rust resources.
    // You should still expect the garbage-collector to run the finalizer at some point,
    // but it will effectively be a no-op.
    public void Destroy() {
        // The exchange on _wasDestroyed lets only the first of Dispose, Destroy or the finalizer
        // drop the wrapper's own count, so repeat calls never decrement twice. Example: idle count
        // 1, two calls in flight make 3, Destroy makes 2, and the second call to finish brings it
        // to 0 and frees.
        if (Interlocked.CompareExchange(ref _wasDestroyed, 1, 0) == 0 && Interlocked.Decrement(ref _callCounter) == 0L) {
            FreeRustArcPtr();
        }
    }

    // Methods that make use of the FFI object should use this method to
    // do the work: `callCounter` tracks the number of in-flight _attempts_
    // at using the object (whether or not they eventually succeed).
    //
    // It assert that the object is still alive, and if it is, it increments
    // the counter and checks again that it's still alive. This ensures that
    // the `Destroy` method doesn't assert the underlying Rust resource out
    // from under an in-flight method call.
    //
    // In addition, if the method is successfully called, this helper
    // method will also call `CloneRustArcPtr()` within the critical
    // region of the counter, and return the cloned pointer to the caller.
    // In theory this is unnecessary, but calling `CloneRustArcPtr` inside
    // a callback gives the caller a place to include an explicit call to
    // `GC.KeepAlive`, which is _also_ theoretically unnecessary but
    // provides some useful robustness against over-eager compliers.
    //
    // Always call `Dispose()` when you're done with the object's resources.
    private void IncrementCallCounter() {
        long count;
        // We need a loop here in order to ensure that we only increment
        // the counter if the value is still non-zero. If the value is
        // zero, then the object has already been destroyed and we need
        // to error out. If the CompareExchange fails, then that means that the value
        // changed between the `Read` and the `CompareExchange` and we need to try
        // again.
        do {
            count = Interlocked.Read(ref _callCounter);
            // A count of 0 means the wrapper's own reference is already gone and the object may be
            // freed. Incrementing from here would revive a dead pointer.
            if (count == 0L) throw new ObjectDisposedException($"'{GetType().Name}' object has already been destroyed");
            // Stops count + 1 from wrapping to a negative value, which would break the test for 0.
            if (count == long.MaxValue) throw new OverflowException($"'{GetType().Name}' call counter would overflow");
        } while (Interlocked.CompareExchange(ref _callCounter, count + 1, count) != count);
    }

    // Decrements the call counter. If the counter drops to zero, it means
    // that the underlying rust resources can be freed, since there's no other
    // uses of this object in flight.
    private void DecrementCallCounter() {
        if (Interlocked.Decrement(ref _callCounter) == 0L)
        {
            FreeRustArcPtr();
        }
    }

    // USED ONLY BY THE RUST CALLING CONVENTION.
    //
    // The C#/Rust calling convention requires that we pass an opaque
    // pointer to the Rust `Arc<T>` to each function call. As part of
    // that convention, it's important that this pointer remain alive until
    // the call is completed.
    //
    // The `callWithPointer()` method is provided as a convenience function
    // to safely keep the pointer alive, taking care of the incrementing and
    // decrementing of the `callCounter` safely.
    //
    // The `action` callback that actually makes the call should explicitly
    // call `GC.KeepAlive` when it's known to be safe to do so.
    internal void CallWithPointer(Action<IntPtr> action) {
        IncrementCallCounter();
        try {
            // The clone is taken only after the counter is raised, so Destroy cannot free the
            // object between the liveness check and the clone.
            action(CloneRustArcPtr());
        }
        finally {
            // Runs even if the native call throws. Otherwise a failed call would leave the count
            // raised and the object would never be freed.
            DecrementCallCounter();
        }
    }

    // USED ONLY BY THE RUST CALLING CONVENTION.
    //
    // The C#/Rust calling convention requires that we pass an opaque
    // pointer to the Rust `Arc<T>` to each function call. As part of
    // that convention, it's important that this pointer remain alive until
    // the call is completed.
    //
    // The `callWithPointer()` method is provided as a convenience function
    // to safely keep the pointer alive, taking care of the incrementing and
    // decrementing of the `callCounter` safely.
    //
    // The `action` callback that actually makes the call should explicitly
    // call `GC.KeepAlive` when it's known to be safe to do so.
    internal T CallWithPointer<T>(Func<IntPtr, T> func) {
        IncrementCallCounter();
        try {
            // Same ordering as the void overload. The result is computed inside the try, so the
            // counter drops only after the value has been produced.
            return func(CloneRustArcPtr());
        }
        finally {
            DecrementCallCounter();
        }
    }

    public void Dispose() {
        Destroy();
        // Destroy has already released the native reference, so the finalizer is skipped for
        // disposed objects.
        GC.SuppressFinalize(this);
    }


    
    public void ClearConnection() {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_clear_connection(
                thisPtr, ref status));
        });

    }
    
    

    

    

    /// <summary>
    /// Throws ObjectDisposedException if the recorder has already been destroyed. The same applies
    /// to every method below.
    /// </summary>
    public void EmitCounter(string @name, long @value, Dictionary<string, string> @dimensions) {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_emit_counter(
                thisPtr, 
                FfiConverterString.INSTANCE.Lower(@name), 
                FfiConverterInt64.INSTANCE.Lower(@value), 
                FfiConverterOptionalDictionaryStringString.INSTANCE.Lower(@dimensions), ref status));
        });

    }
    
    /// <summary>
    /// Outcome is a nullable enum, so null is a valid value and is encoded as an absent option
    /// rather than a default outcome.
    /// </summary>
    public void EmitEvent(string @name, MetricOutcome? @outcome, Dictionary<string, string> @dimensions) {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_emit_event(
                thisPtr, 
                FfiConverterString.INSTANCE.Lower(@name), 
                FfiConverterOptionalTypeMetricOutcome.INSTANCE.Lower(@outcome), 
                FfiConverterOptionalDictionaryStringString.INSTANCE.Lower(@dimensions), ref status));
        });

    }
    
    public void EmitGauge(string @name, double @value, MetricUnit @unit, Dictionary<string, string> @dimensions) {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_emit_gauge(
                thisPtr, 
                FfiConverterString.INSTANCE.Lower(@name), 
                FfiConverterDouble.INSTANCE.Lower(@value), 
                FfiConverterTypeMetricUnit.INSTANCE.Lower(@unit), 
                FfiConverterOptionalDictionaryStringString.INSTANCE.Lower(@dimensions), ref status));
        });

    }
    
    /// <summary>
    /// The duration is supplied by the caller in milliseconds as a double. No timing is done on
    /// this side.
    /// </summary>
    public void EmitTimer(string @name, double @durationMs, MetricOutcome? @outcome, Dictionary<string, string> @dimensions) {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_emit_timer(
                thisPtr, 
                FfiConverterString.INSTANCE.Lower(@name), 
                FfiConverterDouble.INSTANCE.Lower(@durationMs), 
                FfiConverterOptionalTypeMetricOutcome.INSTANCE.Lower(@outcome), 
                FfiConverterOptionalDictionaryStringString.INSTANCE.Lower(@dimensions), ref status));
        });

    }
    
    public void Flush() {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_flush(
                thisPtr, ref status));
        });

    }
    
    /// <summary>
    /// The native result is converted into a managed string inside the pointer scope, before the
    /// call counter drops.
    /// </summary>
    public string RecorderId() {
        return CallWithPointer(thisPtr => {
            return FfiConverterString.INSTANCE.Lift(_UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_recorder_id(
                thisPtr, ref status)));
        });
    }
    
    public void SetConnection(ConnectionInfo @connection) {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_set_connection(
                thisPtr, 
                FfiConverterTypeConnectionInfo.INSTANCE.Lower(@connection), ref status));
        });

    }
    
    /// <summary>
    /// The returned handle owns its own native reference and counter, separate from this recorder.
    /// Dispose it when you are finished with it.
    /// </summary>
    public TimerHandle StartTimer(string @name) {
        return CallWithPointer(thisPtr => {
            return FfiConverterTypeTimerHandle.INSTANCE.Lift(_UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_start_timer(
                thisPtr, 
                FfiConverterString.INSTANCE.Lower(@name), ref status)));
        });
    }
    

}

class FfiConverterTypeMetricsRecorder: FfiConverter<MetricsRecorder, IntPtr> {
    public static FfiConverterTypeMetricsRecorder INSTANCE = new FfiConverterTypeMetricsRecorder();

    /// <summary>
    /// Returns a cloned pointer, so every lowering hands the receiver its own reference. The
    /// wrapper keeps its own.
    /// </summary>
    public override IntPtr Lower(MetricsRecorder value) {
        return value.CallWithPointer(thisPtr => {
            return thisPtr;
        });
    }

    /// <summary>
    /// The new wrapper takes ownership of the pointer and frees it on Destroy. Lift the same
    /// pointer only once.
    /// </summary>
    public override MetricsRecorder Lift(IntPtr value) {
        return new MetricsRecorder(value);
    }

    public override MetricsRecorder Read(BigEndianStream stream) {
        return Lift(new IntPtr(stream.ReadLong()));
    }

    /// <summary>
    /// Always 8, even on 32-bit platforms, because Write and Read use a 64-bit long.
    /// </summary>
    public override int AllocationSize(MetricsRecorder value) {
        return 8;
    }

    public override void Write(MetricsRecorder value, BigEndianStream stream) {
        // Calls Lower, so each serialized recorder carries its own cloned reference.
        stream.WriteLong(Lower(value).ToInt64());
    }
}
