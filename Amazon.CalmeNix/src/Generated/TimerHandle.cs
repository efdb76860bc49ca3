using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Amazon.CalmeNix.Generated;
public interface ITimerHandle
{
    void AddDimension(string @key, string @value);

    void Pause();

    void Resume();

    void SetOutcome(MetricOutcome @outcome);

    void StopAndEmit();

}

/// <summary>
/// Same lifetime scheme as MetricsRecorder: an own-reference count, per-call increments, and a free
/// when the count reaches 0.
/// </summary>
public class TimerHandle : ITimerHandle, IDisposable {
    protected IntPtr pointer;
    private int _wasDestroyed;
    /// <summary>
    /// 1 stands for the wrapper's own reference. In-flight calls add to it, and reaching 0 frees
    /// the native handle.
    /// </summary>
    private long _callCounter = 1L;

    public TimerHandle(IntPtr pointer) {
        this.pointer = pointer;
    }

    ~TimerHandle() {
        Destroy();
    }

    // Assert that the underlying Rust `Arc<T>` is freed. It is invalid to call
    // this function while other threads are using this `FFIObject` or any
    // referenced object.
    protected void FreeRustArcPtr() {
        _UniffiHelpers.RustCall((ref status) => _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_free_timerhandle(pointer, ref status)
        );
    }

    // Clone the underlying Rust `Arc<T>`. This increments the reference count on the Arc, and returns
    // the opaque pointer to the `Arc<T>` that should be used wherever an instance of this object is
    // passed as a function argument.
    // NOTE: For methods, you probably want to use `callWithPointer()` instead to prevent
    // race conditions with `destroy()`.
    protected IntPtr CloneRustArcPtr() {
        return _UniffiHelpers.RustCall((ref status) => _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_clone_timerhandle(pointer, ref status)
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
        // Only the first Destroy drops the own count. With a call in flight the count goes from 2
        // to 1, and that call's finally frees the handle.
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
            // The handle may already be freed. Raising the count from 0 would revive it, so the
            // call fails instead.
            if (count == 0L) throw new ObjectDisposedException($"'{GetType().Name}' object has already been destroyed");
            // Keeps count + 1 from wrapping past long.MaxValue into a negative value.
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
            // The clone is taken while the counter is raised, so a concurrent Destroy cannot free
            // the handle first.
            action(CloneRustArcPtr());
        }
        finally {
            // Runs on success and on exception alike, so the count always returns to its prior
            // value.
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
            // The value is produced before the finally runs, so the counter drops only after the
            // native call has returned.
            return func(CloneRustArcPtr());
        }
        finally {
            DecrementCallCounter();
        }
    }

    public void Dispose() {
        // The own reference has already been dropped, so running the finalizer would do no work.
        Destroy();
        GC.SuppressFinalize(this);
    }


    
    /// <summary>
    /// Throws ObjectDisposedException once the handle is destroyed. The same applies to Pause,
    /// Resume, SetOutcome and StopAndEmit.
    /// </summary>
    public void AddDimension(string @key, string @value) {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_add_dimension(
                thisPtr, 
                FfiConverterString.INSTANCE.Lower(@key), 
                FfiConverterString.INSTANCE.Lower(@value), ref status));
        });

    }
    
    public void Pause() {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_pause(
                thisPtr, ref status));
        });

    }
    
    public void Resume() {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_resume(
                thisPtr, ref status));
        });

    }
    
    /// <summary>
    /// Unlike the recorder's emit methods, the outcome here is not nullable, so a value must always
    /// be given.
    /// </summary>
    public void SetOutcome(MetricOutcome @outcome) {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_set_outcome(
                thisPtr, 
                FfiConverterTypeMetricOutcome.INSTANCE.Lower(@outcome), ref status));
        });

    }
    
    public void StopAndEmit() {
        CallWithPointer(thisPtr => {
            _UniffiHelpers.RustCall((ref status) =>
            _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_stop_and_emit(
                thisPtr, ref status));
        });

    }
    

}

class FfiConverterTypeTimerHandle: FfiConverter<TimerHandle, IntPtr> {
    public static FfiConverterTypeTimerHandle INSTANCE = new FfiConverterTypeTimerHandle();

    /// <summary>
    /// Each lowering clones the native reference, so the receiver gets a reference separate from
    /// this wrapper's.
    /// </summary>
    public override IntPtr Lower(TimerHandle value) {
        return value.CallWithPointer(thisPtr => {
            return thisPtr;
        });
    }

    /// <summary>
    /// The new wrapper owns the pointer and frees it when destroyed. Don't lift the same pointer
    /// twice.
    /// </summary>
    public override TimerHandle Lift(IntPtr value) {
        return new TimerHandle(value);
    }

    public override TimerHandle Read(BigEndianStream stream) {
        return Lift(new IntPtr(stream.ReadLong()));
    }

    public override int AllocationSize(TimerHandle value) {
        // Fixed at 8 bytes, matching the 64-bit long used by Read and Write on every platform.
        return 8;
    }

    public override void Write(TimerHandle value, BigEndianStream stream) {
        stream.WriteLong(Lower(value).ToInt64());
    }
}
