/*
 * Declares the managed side of a native boundary to a library that exposes loggers, a logger
 * factory, a metrics manager, metrics recorders and timer handles, along with the buffer and
 * future plumbing those calls depend on. Objects cross the boundary as opaque nint handles, and
 * text or structured values cross as RustBuffer values. Each fallible call reports its outcome by
 * writing into a UniffiRustCallStatus passed by reference, not by throwing. The static constructor
 * checks the library's contract version, then a checksum for every top-level function and object
 * method, before any entry point can run. The delegate and struct declarations at the end fix the
 * shapes of callbacks and completion records exchanged with the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace Amazon.CalmeNix.Generated;

        /// <summary>
        /// Every member is static, so the runtime runs the static constructor once, before the
        /// first use of any of them. If that constructor throws, the type stays unusable, and every
        /// later call fails with a TypeInitializationException instead of reaching native code. A
        /// missing native library surfaces the same way, because the first native call happens
        /// inside that constructor.
        /// </summary>
        internal static class _UniFFILib {
        /// <summary>
        /// Returns another handle to the same native logger object that ptr refers to. Each handle
        /// obtained this way is a separate reference on the native side. It is released on its own
        /// through the free entry below, whatever happens to ptr.
        /// </summary>
        [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_clone_logger(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Releases the native reference behind ptr. After this call the handle must not reach any logger
/// entry point again, including a second free, because the object may already be gone.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_free_logger(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Hands the logger a new level encoded in a RustBuffer. A RustBuffer passed by value as an
/// argument is taken over by the native call, so the caller does not free it afterwards. Any
/// failure is written into the status, not returned.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_logger_change_level(nint ptr,
        RustBuffer level,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Reads the level back as a RustBuffer allocated on the native side. Once it is decoded, the
/// buffer goes back through rustbuffer_free; skipping that leaks native memory on every call.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern RustBuffer uniffi_peldatra_euc_clients_telemetry_fn_method_logger_current_level(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Sends message at debug severity. Like every message-taking logger entry here, it takes the
/// handle, one RustBuffer and the status, and returns nothing. Problems appear only in the status
/// after the call.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_logger_debug(nint ptr,
        RustBuffer message,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Same shape as the debug entry; only the native method that receives the message differs, and
/// that method is the error one.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_logger_error(nint ptr,
        RustBuffer message,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Fatal counterpart of the entries above. The signature returns void, and nothing in it implies
/// the process stops afterwards, so control comes back here as with any other level.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_logger_fatal(nint ptr,
        RustBuffer message,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Takes no payload beyond the handle. A flush failure is reported only through the status, so
/// callers that care must inspect it rather than wait for an exception.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_logger_flush(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Info-level member of the same message family. Its argument order is identical, so a wrapper can
/// route all six severities through one helper that only picks the entry point.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_logger_info(nint ptr,
        RustBuffer message,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Returns the logger's identifier in a native-owned RustBuffer. It follows the same free rule as
/// current_level. Two calls return two separate buffers, so identifiers are compared after
/// decoding, not by buffer.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern RustBuffer uniffi_peldatra_euc_clients_telemetry_fn_method_logger_logger_id(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Verbose-level member of the message family. It has the same ownership rule: the message buffer
/// is consumed by the call.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_logger_verbose(nint ptr,
        RustBuffer message,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Warning-level member of the message family, the last of the six severities declared for the
/// logger.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_logger_warning(nint ptr,
        RustBuffer message,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Clones a logger factory handle; it keeps the same separate-reference rule as the logger clone
/// above.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_clone_loggerfactory(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Releases a logger factory reference. Later calls must not use this handle.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_free_loggerfactory(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Identifies the target by a loggerId buffer rather than a logger handle. The caller therefore
/// needs only the identifier, and any logger handles it still holds are not released by this call.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_loggerfactory_dispose(nint ptr,
        RustBuffer loggerId,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Takes only the factory handle. Logger handles already obtained elsewhere still need their own
/// free calls, because nothing here receives them.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_loggerfactory_dispose_all(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Unlike get_or_create, this returns a RustBuffer rather than a handle. The result must be decoded
/// before use, and the buffer is then freed through rustbuffer_free.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern RustBuffer uniffi_peldatra_euc_clients_telemetry_fn_method_loggerfactory_get(nint ptr,
        RustBuffer loggerId,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Takes an id and a context buffer and returns an object handle directly as nint. The caller owns
/// that handle and releases it with the free entry matching the object's type. Both buffers are
/// consumed by the call.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_method_loggerfactory_get_or_create(nint ptr,
        RustBuffer loggerId,
        RustBuffer context,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Clones a metrics manager handle, which is a separate reference released by its own free call.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_clone_metricsmanager(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Releases a metrics manager reference. The handle is dead afterwards.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_free_metricsmanager(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Disposes by recorderId buffer, mirroring the logger factory's dispose. It does not receive or
/// release any recorder handle the caller holds.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_dispose(nint ptr,
        RustBuffer recorderId,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Manager-wide dispose taking only the handle. Recorder handles held by the caller still need
/// their own free calls.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_dispose_all(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Flush across the manager, taking only the handle. It is the manager-level counterpart of the
/// recorder's own flush entry further down.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_flush_all(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Returns a RustBuffer rather than a handle, like the logger factory's get. Decode it, then free
/// it through rustbuffer_free.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern RustBuffer uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_get(nint ptr,
        RustBuffer recorderId,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Returns an object handle as nint from an id plus a context buffer. The handle belongs to the
/// caller, and both argument buffers are consumed.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_get_or_create(nint ptr,
        RustBuffer recorderId,
        RustBuffer context,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Clones a metrics recorder handle into a separate reference that needs its own free.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_clone_metricsrecorder(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Releases a metrics recorder reference; the handle must not be reused afterwards.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_free_metricsrecorder(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Takes only the recorder handle, with no connection value. set_connection further down is the
/// entry that supplies one.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_clear_connection(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// The counter value crosses as a 64-bit signed long, so it can range from -9223372036854775808 to
/// 9223372036854775807. Nothing in this declaration rejects negatives. Name and dimensions each
/// travel as a consumed RustBuffer.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_emit_counter(nint ptr,
        RustBuffer name,
        long value,
        RustBuffer dimensions,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Carries no numeric value at all: name, outcome and dimensions are all RustBuffer. Passing them
/// in the wrong order still compiles and sends the wrong data.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_emit_event(nint ptr,
        RustBuffer name,
        RustBuffer outcome,
        RustBuffer dimensions,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// The value is a double with a separate unit buffer, so the unit travels with each call. Name,
/// unit and dimensions share the RustBuffer type, and the compiler cannot catch a swap between
/// them.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_emit_gauge(nint ptr,
        RustBuffer name,
        double value,
        RustBuffer unit,
        RustBuffer dimensions,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// The argument order is name, durationMs, outcome, dimensions. The duration is a double, so
/// fractional values such as 12.5 pass through unchanged. Outcome and dimensions are both
/// RustBuffer, so their order must be kept by hand.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_emit_timer(nint ptr,
        RustBuffer name,
        double durationMs,
        RustBuffer outcome,
        RustBuffer dimensions,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Recorder-level flush taking only the handle. A failure shows in the status, not as a return
/// value.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_flush(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Returns the recorder's identifier in a native-owned RustBuffer, freed through rustbuffer_free
/// once it is decoded.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern RustBuffer uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_recorder_id(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Supplies a connection value as a consumed RustBuffer. clear_connection above takes no argument
/// and is the counterpart entry.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_set_connection(nint ptr,
        RustBuffer connection,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Returns a new object handle as nint from a name buffer. The caller owns the handle and must
/// release it through a free entry once it is no longer needed.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_method_metricsrecorder_start_timer(nint ptr,
        RustBuffer name,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Clones a timer handle into a separate native reference released by its own free call.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_clone_timerhandle(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Releases a timer handle reference. Calls made with this handle afterwards are invalid.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_free_timerhandle(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Adds one key and value pair per call, both as consumed RustBuffer values. Several dimensions
/// mean several calls.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_add_dimension(nint ptr,
        RustBuffer key,
        RustBuffer value,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Takes only the handle. It forms a pair with resume below, and neither reports anything except
/// through the status.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_pause(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Resume counterpart of pause, with the same single-handle signature.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_resume(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Sets the outcome from a consumed RustBuffer. Calling it before stop_and_emit is the only
/// ordering this file's signatures make possible for the outcome to travel with the emitted timing.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_set_outcome(nint ptr,
        RustBuffer outcome,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Takes no arguments beyond the handle and returns nothing. Whatever it emits is decided on the
/// native side from state set through the timer handle entries above.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void uniffi_peldatra_euc_clients_telemetry_fn_method_timerhandle_stop_and_emit(nint ptr,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Needs no object handle, only the status, and returns a handle as nint. It is one of just two
/// entry points here that yield a handle without already holding one.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_func_logger_factory_instance(ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// The second handle source that needs no prior handle; it returns the metrics manager side as
/// nint.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern nint uniffi_peldatra_euc_clients_telemetry_fn_func_metrics_manager_instance(ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Asks the native side for a buffer of size bytes. The result is freed through rustbuffer_free
/// like any native-owned buffer.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern RustBuffer ffi_peldatra_euc_clients_telemetry_rustbuffer_alloc(ulong size,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Builds a RustBuffer from a ForeignBytes value. The resulting buffer follows the same free rule
/// as one returned from any other entry point.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern RustBuffer ffi_peldatra_euc_clients_telemetry_rustbuffer_from_bytes(ForeignBytes bytes,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Releases a buffer. A RustBuffer the caller received and kept passes through here once. A buffer
/// already handed to another entry point as an argument must not, because that call took it over.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern void ffi_peldatra_euc_clients_telemetry_rustbuffer_free(RustBuffer buf,
        ref UniffiRustCallStatus _uniffi_out_err);
/// <summary>
/// Grows buf to make room for additional more bytes and returns the buffer to use from then on. The
/// value passed in is treated as gone, since enlarging may move its data.
/// </summary>
[DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
internal static extern RustBuffer ffi_peldatra_euc_clients_telemetry_rustbuffer_reserve(RustBuffer buf,
        ulong additional,
        ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Shape of the function the native side calls when a polled future makes progress. data
      /// carries back the callbackData given to the poll entry, and pollResult tells the caller
      /// whether to complete or poll again. The managed delegate behind the pointer must stay
      /// reachable while the native side can still call it; otherwise the garbage collector may
      /// reclaim it.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiRustFutureContinuationCallback(UInt64 data, sbyte pollResult);

      /// <summary>
      /// Futures producing u8 follow the protocol shared by every family below. Poll with a
      /// callback pointer and callbackData, and poll again whenever the callback reports not ready.
      /// Once it reports ready, call complete to read the value and status, then call free on the
      /// handle.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_u8" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_u8(nint handle,
        nint callback,
        nint callbackData);
      /// <summary>
      /// Cancels a pending u8 future. The handle still goes through free afterwards, because
      /// cancelling does not release it.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_u8" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_u8(nint handle);

      /// <summary>
      /// Releases the u8 future handle. Nothing may be called with it afterwards, including
      /// complete.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_u8" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_u8(nint handle);

      /// <summary>
      /// Reads the u8 result as a byte and fills the status. It belongs after the callback reports
      /// ready and before free, since free drops the future along with its result.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_u8" )]
      public static extern byte ffi_peldatra_euc_clients_telemetry_rust_future_complete_u8(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Same protocol for i8 futures. complete returns sbyte, so values from -128 to 127 keep
      /// their sign instead of reading as 0 to 255.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_i8" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_i8(nint handle,
        nint callback,
        nint callbackData);
      /// <summary>
      /// Cancel for i8 futures; as with u8, free is still needed afterwards.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_i8" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_i8(nint handle);

      /// <summary>
      /// Releases the i8 future handle, the final step of its protocol.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_i8" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_i8(nint handle);

      /// <summary>
      /// Returns the i8 result as sbyte, valid only after the ready signal and before free.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_i8" )]
      public static extern sbyte ffi_peldatra_euc_clients_telemetry_rust_future_complete_i8(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for u16 futures; the callback pointer must match
      /// UniffiRustFutureContinuationCallback.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_u16" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_u16(nint handle,
        nint callback,
        nint callbackData);
      /// <summary>
      /// Cancel for u16 futures, followed by free like the other families.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_u16" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_u16(nint handle);

      /// <summary>
      /// Final release of a u16 future handle.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_u16" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_u16(nint handle);

      /// <summary>
      /// Returns ushort, covering 0 to 65535. The status argument decides whether that number is
      /// meaningful.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_u16" )]
      public static extern ushort ffi_peldatra_euc_clients_telemetry_rust_future_complete_u16(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for i16 futures, following the same repeat-until-ready loop.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_i16" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_i16(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_i16" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_i16(nint handle);

      /// <summary>
      /// Releases an i16 future handle after complete or cancel.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_i16" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_i16(nint handle);

      /// <summary>
      /// Returns short, covering -32768 to 32767. Read the status before trusting the value.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_i16" )]
      public static extern short ffi_peldatra_euc_clients_telemetry_rust_future_complete_i16(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for u32 futures.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_u32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_u32(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_u32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_u32(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_u32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_u32(nint handle);

      /// <summary>
      /// Returns uint, covering 0 to 4294967295. It is only meaningful once the callback has
      /// reported ready.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_u32" )]
      public static extern uint ffi_peldatra_euc_clients_telemetry_rust_future_complete_u32(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for i32 futures.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_i32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_i32(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_i32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_i32(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_i32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_i32(nint handle);

      /// <summary>
      /// Returns int with its sign preserved. The status shows whether the future failed instead of
      /// producing a value.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_i32" )]
      public static extern int ffi_peldatra_euc_clients_telemetry_rust_future_complete_i32(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for u64 futures.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_u64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_u64(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_u64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_u64(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_u64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_u64(nint handle);

      /// <summary>
      /// Returns ulong, covering 0 to 18446744073709551615. That range exceeds long, so mapping the
      /// value into signed code can overflow.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_u64" )]
      public static extern ulong ffi_peldatra_euc_clients_telemetry_rust_future_complete_u64(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for i64 futures.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_i64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_i64(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_i64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_i64(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_i64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_i64(nint handle);

      /// <summary>
      /// Returns long. A failed future still returns some number here, so the status check comes
      /// first.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_i64" )]
      public static extern long ffi_peldatra_euc_clients_telemetry_rust_future_complete_i64(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for f32 futures.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_f32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_f32(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_f32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_f32(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_f32" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_f32(nint handle);

      /// <summary>
      /// Returns float, a 32-bit value. Widening it to double afterwards cannot restore precision
      /// lost on the native side.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_f32" )]
      public static extern float ffi_peldatra_euc_clients_telemetry_rust_future_complete_f32(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for f64 futures.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_f64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_f64(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_f64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_f64(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_f64" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_f64(nint handle);

      /// <summary>
      /// Returns double, with the same status-first rule as the integer families.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_f64" )]
      public static extern double ffi_peldatra_euc_clients_telemetry_rust_future_complete_f64(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for futures whose result is an object handle.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_pointer" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_pointer(nint handle,
        nint callback,
        nint callbackData);
      /// <summary>
      /// Cancel for pointer futures. If the future had already produced a handle, this call does
      /// not hand it back.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_pointer" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_pointer(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_pointer" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_pointer(nint handle);

      /// <summary>
      /// Returns an object handle as nint, which the caller then owns. Freeing the future does not
      /// release that handle, so it still needs the matching object free.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_pointer" )]
      public static extern nint ffi_peldatra_euc_clients_telemetry_rust_future_complete_pointer(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for futures whose result is a RustBuffer.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_rust_buffer" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_rust_buffer(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_rust_buffer" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_rust_buffer(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_rust_buffer" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_rust_buffer(nint handle);

      /// <summary>
      /// Returns a RustBuffer that must pass through rustbuffer_free after decoding. This is
      /// separate from freeing the future handle, so both releases are needed.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_rust_buffer" )]
      public static extern RustBuffer ffi_peldatra_euc_clients_telemetry_rust_future_complete_rust_buffer(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);
      /// <summary>
      /// Poll for futures that produce no value.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_poll_void" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_poll_void(nint handle,
        nint callback,
        nint callbackData);
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_cancel_void" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_cancel_void(nint handle);

      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
             EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_free_void" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_free_void(nint handle);

      /// <summary>
      /// Returns nothing, so its only job is filling the status. Skipping it means an error raised
      /// by the future is never seen.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="ffi_peldatra_euc_clients_telemetry_rust_future_complete_void" )]
      public static extern void ffi_peldatra_euc_clients_telemetry_rust_future_complete_void(nint handle,
             ref UniffiRustCallStatus _uniffi_out_err);

      /// <summary>
      /// Returns a 16-bit value that the library reports for logger_factory_instance. It takes no
      /// status argument, so the only judgement of its result is the comparison in
      /// UniffiCheckApiChecksums.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_func_logger_factory_instance")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_func_logger_factory_instance();
      /// <summary>
      /// Checksum entry for metrics_manager_instance, compared against its expected constant in the
      /// checks below.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_func_metrics_manager_instance")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_func_metrics_manager_instance();
      /// <summary>
      /// Logger method checksum entries begin here. Each returns a ushort between 0 and 65535 and
      /// takes no arguments.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_change_level")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_change_level();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_current_level")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_current_level();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_debug")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_debug();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_error")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_error();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_fatal")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_fatal();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_flush")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_flush();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_info")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_info();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_logger_id")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_logger_id();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_verbose")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_verbose();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_warning")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_warning();
      /// <summary>
      /// Logger factory method checksum entries begin here, one for each factory method bound
      /// above.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_dispose")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_dispose();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_dispose_all")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_dispose_all();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_get")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_get();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_get_or_create")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_get_or_create();
      /// <summary>
      /// Metrics manager method checksum entries begin here.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_dispose")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_dispose();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_dispose_all")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_dispose_all();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_flush_all")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_flush_all();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_get")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_get();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_get_or_create")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_get_or_create();
      /// <summary>
      /// Metrics recorder method checksum entries begin here.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_clear_connection")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_clear_connection();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_counter")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_counter();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_event")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_event();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_gauge")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_gauge();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_timer")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_timer();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_flush")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_flush();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_recorder_id")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_recorder_id();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_set_connection")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_set_connection();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_start_timer")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_start_timer();
      /// <summary>
      /// Timer handle method checksum entries begin here, ending with stop_and_emit.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_add_dimension")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_add_dimension();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_pause")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_pause();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_resume")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_resume();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_set_outcome")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_set_outcome();
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl,
        EntryPoint="uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_stop_and_emit")]
      public static extern ushort uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_stop_and_emit();
      /// <summary>
      /// Reports the library's contract version as a uint. It is the first native call the static
      /// constructor makes, so loading the library happens here.
      /// </summary>
      [DllImport("peldatra_euc_clients_telemetry", CallingConvention = CallingConvention.Cdecl
        )]
      public static extern uint ffi_peldatra_euc_clients_telemetry_uniffi_contract_version();

        /// <summary>
        /// Checks the contract version before any checksum. If the library is built for a different
        /// contract, its checksum entries cannot be relied on, so the broader mismatch is reported
        /// first.
        /// </summary>
        static _UniFFILib() {
                    UniffiCheckContractApiVersion();
                    UniffiCheckApiChecksums();
        }
        
        /// <summary>
        /// Compares the library's contract version with the constant below. If the library returns
        /// 25, for example, the exception reads expected version `26`, library returned `25`, and
        /// initialisation stops there.
        /// </summary>
        private static void UniffiCheckContractApiVersion() {
          const uint expectedContractVersion = 26;
          var contractVersion = ffi_peldatra_euc_clients_telemetry_uniffi_contract_version();
          // Both sides widen to ulong before comparing. For two uint values this gives the same
          // answer as comparing them directly, so 26 against 25 is unequal either way.
          if ((ulong)expectedContractVersion != (ulong)contractVersion)
          {
              // The message carries both numbers, so the mismatch can be diagnosed from the
              // exception alone without attaching a debugger.
              throw new UniffiContractVersionException($"Amazon.CalmeNix.Generated: uniffi bindings expected version `{expectedContractVersion}`, library returned `{contractVersion}`");
          }
        }

        /// <summary>
        /// Runs a fixed sequence of checks that stops at the first mismatch. The exception names
        /// only one function even if several differ, so resolving it and rerunning may reveal the
        /// next one.
        /// </summary>
        private static void UniffiCheckApiChecksums() {
            
          // The first check covers logger_factory_instance. A library returning any value other
          // than 45719 here throws before the metrics manager check ever runs.
          var checksum = uniffi_peldatra_euc_clients_telemetry_checksum_func_logger_factory_instance();
          if (checksum != 45719) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_func_logger_factory_instance` checksum `45719`, library returned `{checksum}`");
          }
          // Second top-level function check; it runs only after the first one matched.
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_func_metrics_manager_instance();
          if (checksum != 26661) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_func_metrics_manager_instance` checksum `26661`, library returned `{checksum}`");
          }
          // Logger method checks start here. Clone and free entries have no checksum, so they are
          // never verified by this method.
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_change_level();
          if (checksum != 64111) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_change_level` checksum `64111`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_current_level();
          if (checksum != 11085) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_current_level` checksum `11085`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_debug();
          if (checksum != 40718) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_debug` checksum `40718`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_error();
          if (checksum != 59517) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_error` checksum `59517`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_fatal();
          if (checksum != 43929) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_fatal` checksum `43929`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_flush();
          if (checksum != 64521) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_flush` checksum `64521`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_info();
          if (checksum != 21308) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_info` checksum `21308`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_logger_id();
          if (checksum != 56629) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_logger_id` checksum `56629`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_verbose();
          if (checksum != 50070) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_verbose` checksum `50070`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_warning();
          if (checksum != 38695) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_logger_warning` checksum `38695`, library returned `{checksum}`");
          }
          // Logger factory method checks, covering dispose, dispose_all, get and get_or_create in
          // that order.
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_dispose();
          if (checksum != 23577) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_dispose` checksum `23577`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_dispose_all();
          if (checksum != 15391) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_dispose_all` checksum `15391`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_get();
          if (checksum != 65226) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_get` checksum `65226`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_get_or_create();
          if (checksum != 4715) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_loggerfactory_get_or_create` checksum `4715`, library returned `{checksum}`");
          }
          // Metrics manager method checks follow the same order as the factory's, with flush_all
          // in the middle.
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_dispose();
          if (checksum != 13069) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_dispose` checksum `13069`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_dispose_all();
          if (checksum != 18189) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_dispose_all` checksum `18189`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_flush_all();
          if (checksum != 43145) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_flush_all` checksum `43145`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_get();
          if (checksum != 38351) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_get` checksum `38351`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_get_or_create();
          if (checksum != 46452) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsmanager_get_or_create` checksum `46452`, library returned `{checksum}`");
          }
          // Metrics recorder checks, from clear_connection through start_timer.
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_clear_connection();
          if (checksum != 15728) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_clear_connection` checksum `15728`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_counter();
          if (checksum != 11204) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_counter` checksum `11204`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_event();
          if (checksum != 28656) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_event` checksum `28656`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_gauge();
          if (checksum != 28693) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_gauge` checksum `28693`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_timer();
          if (checksum != 20550) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_emit_timer` checksum `20550`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_flush();
          if (checksum != 14877) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_flush` checksum `14877`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_recorder_id();
          if (checksum != 37429) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_recorder_id` checksum `37429`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_set_connection();
          if (checksum != 14588) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_set_connection` checksum `14588`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_start_timer();
          if (checksum != 33344) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_metricsrecorder_start_timer` checksum `33344`, library returned `{checksum}`");
          }
          // Timer handle checks, the last group in the sequence.
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_add_dimension();
          if (checksum != 23289) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_add_dimension` checksum `23289`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_pause();
          if (checksum != 65328) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_pause` checksum `65328`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_resume();
          if (checksum != 6339) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_resume` checksum `6339`, library returned `{checksum}`");
          }
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_set_outcome();
          if (checksum != 40454) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_set_outcome` checksum `40454`, library returned `{checksum}`");
          }
          // Final check. Getting past it means every listed checksum matched, and the type
          // finishes initialising normally.
          checksum = uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_stop_and_emit();
          if (checksum != 23845) {
            throw new UniffiContractChecksumException($"Amazon.CalmeNix.Generated: uniffi bindings expected function `uniffi_peldatra_euc_clients_telemetry_checksum_method_timerhandle_stop_and_emit` checksum `23845`, library returned `{checksum}`");
          }
        }
        /// <summary>
        /// Function shape the native side calls with a ulong handle so that the managed side can
        /// release what the handle refers to. It uses Cdecl, like every entry point in this class.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiCallbackInterfaceFree(ulong handle);
        /// <summary>
        /// Same shape as the delegate above, used as the release function for a foreign future's
        /// handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureFree(ulong handle);
        /// <summary>
        /// Pairs a handle with free, a function pointer held as nint that the native side calls
        /// with that handle. Structs marshal with sequential layout by default, so the field order
        /// here is part of the native contract.
        /// </summary>
        public struct UniffiForeignFuture {
            public ulong handle;
            public nint free;
        }

      /// <summary>
      /// The completion callback passes callbackData back unchanged, alongside a struct holding the
      /// u8 value and the call status.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteU8(UInt64 callbackData, UniffiForeignFutureStructU8 result );
      /// <summary>
      /// The value comes first and the status second. Reordering the fields changes the layout the
      /// native side reads.
      /// </summary>
      public struct UniffiForeignFutureStructU8 {
          public byte returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// i8 completion callback, the signed counterpart of the u8 one.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteI8(UInt64 callbackData, UniffiForeignFutureStructI8 result );
      public struct UniffiForeignFutureStructI8 {
          public sbyte returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// u16 completion callback with its matching struct below.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteU16(UInt64 callbackData, UniffiForeignFutureStructU16 result );
      public struct UniffiForeignFutureStructU16 {
          public ushort returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// i16 completion callback.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteI16(UInt64 callbackData, UniffiForeignFutureStructI16 result );
      public struct UniffiForeignFutureStructI16 {
          public short returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// u32 completion callback.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteU32(UInt64 callbackData, UniffiForeignFutureStructU32 result );
      public struct UniffiForeignFutureStructU32 {
          public uint returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// i32 completion callback.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteI32(UInt64 callbackData, UniffiForeignFutureStructI32 result );
      public struct UniffiForeignFutureStructI32 {
          public int returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// u64 completion callback. Its returnValue is ulong, so values above 9223372036854775807
      /// fit.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteU64(UInt64 callbackData, UniffiForeignFutureStructU64 result );
      public struct UniffiForeignFutureStructU64 {
          public ulong returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// i64 completion callback.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteI64(UInt64 callbackData, UniffiForeignFutureStructI64 result );
      public struct UniffiForeignFutureStructI64 {
          public long returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// f32 completion callback carrying a float.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteF32(UInt64 callbackData, UniffiForeignFutureStructF32 result );
      public struct UniffiForeignFutureStructF32 {
          public float returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// f64 completion callback carrying a double.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteF64(UInt64 callbackData, UniffiForeignFutureStructF64 result );
      public struct UniffiForeignFutureStructF64 {
          public double returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// Pointer completion callback. Its returnValue is an nint handle whose ownership passes with
      /// the result.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompletePointer(UInt64 callbackData, UniffiForeignFutureStructPointer result );
      public struct UniffiForeignFutureStructPointer {
          public nint returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// RustBuffer completion callback. The buffer in returnValue is released through
      /// rustbuffer_free by whoever ends up owning it.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteRustBuffer(UInt64 callbackData, UniffiForeignFutureStructRustBuffer result );
      public struct UniffiForeignFutureStructRustBuffer {
          public RustBuffer returnValue;
          public UniffiRustCallStatus callStatus;
      }

      /// <summary>
      /// Void completion callback. Its struct carries only the status, so success or failure is the
      /// whole result.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void UniffiForeignFutureCompleteVoid(UInt64 callbackData, UniffiForeignFutureStructVoid result );
      public struct UniffiForeignFutureStructVoid {
          public UniffiRustCallStatus callStatus;
      }
    }
