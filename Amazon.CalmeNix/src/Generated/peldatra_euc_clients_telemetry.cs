/*
 * Connects .NET code to a native telemetry library. Converter classes turn integers, doubles,
 * booleans and strings into the values and byte layouts the native side exchanges. Three handle
 * classes wrap native pointers for a logger, a logger factory and a metrics manager. Each handle
 * has an atomic call counter that starts at 1 for its own reference. Every method raises the
 * counter, gets a cloned native pointer, calls the native function through _UniffiHelpers.RustCall
 * with a status record, then lowers the counter. Destroy drops the initial reference, and
 * whichever step brings the counter to zero frees the pointer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Text;
using System.Threading;

#pragma warning disable 8625




namespace Amazon.CalmeNix.Generated {
    /// <summary>
    /// Passes 32-bit integers unchanged as direct arguments and return values. Only Read and Write
    /// touch a stream, and AllocationSize reports 4 bytes for each value written with WriteInt.
    /// </summary>
    internal class FfiConverterInt32: FfiConverter<Int32, Int32> {
        public override Int32 Lift(Int32 value) {
            return value;
        }

        public override int Read(BigEndianStream stream) {
            return stream.ReadInt();
        }

        public override int Lower(Int32 value) {
            return value;
        }
        
        public override int AllocationSize(Int32 value) {
            return 4;
        }

        public override void Write(Int32 value, BigEndianStream stream) {
            stream.WriteInt(value);
        }

        /// <summary>
        /// Shared instance; the converter holds no state, so one object serves every caller.
        /// </summary>
        public static FfiConverterInt32 INSTANCE = new FfiConverterInt32();
    }

    /// <summary>
    /// Passes 64-bit integers unchanged as direct values, and reports 8 bytes for each value
    /// written to a stream with WriteLong.
    /// </summary>
    internal class FfiConverterInt64: FfiConverter<Int64, Int64> {
        public override Int64 Lift(Int64 value) {
            return value;
        }

        public override long Read(BigEndianStream stream) {
            return stream.ReadLong();
        }

        public override long Lower(Int64 value) {
            return value;
        }
        
        public override int AllocationSize(Int64 value) {
            return 8;
        }

        public override void Write(Int64 value, BigEndianStream stream) {
            stream.WriteLong(value);
        }

        public static FfiConverterInt64 INSTANCE = new FfiConverterInt64();
    }

    /// <summary>
    /// Passes doubles unchanged as direct values, and reports 8 bytes for each value written to a
    /// stream with WriteDouble.
    /// </summary>
    internal class FfiConverterDouble: FfiConverter<double, double> {
        public override double Lift(double value) {
            return value;
        }

        public override double Read(BigEndianStream stream) {
            return stream.ReadDouble();
        }

        public override double Lower(double value) {
            return value;
        }
        
        public override int AllocationSize(double value) {
            return 8;
        }

        public override void Write(double value, BigEndianStream stream) {
            stream.WriteDouble(value);
        }

        public static FfiConverterDouble INSTANCE = new FfiConverterDouble();
    }

    /// <summary>
    /// Booleans cross the boundary as a signed byte, not as a managed bool.
    /// </summary>
    internal class FfiConverterBoolean: FfiConverter<bool, sbyte> {
        public override bool Lift(sbyte value) {
            // Any nonzero byte counts as true, so 1, -1 and 2 all lift to true; only 0 gives
            // false.
            return value != 0;
        }

        public override bool Read(BigEndianStream stream) {
            return Lift(stream.ReadSByte());
        }
        
        public override sbyte Lower(bool value) {
            // Always emits exactly 1 or 0, so a value written here lifts back to the same bool.
            return (sbyte)(value ? 1 : 0);
        }

        public override int AllocationSize(bool value) {
            return 1;
        }

        public override void Write(bool value, BigEndianStream stream) {
            stream.WriteSByte(Lower(value));
        }

        public static FfiConverterBoolean INSTANCE = new FfiConverterBoolean();
    }

    /// <summary>
    /// Uses two encodings. Lift and Lower move bare UTF-8 bytes in a RustBuffer whose len field
    /// carries the size. Read and Write put a 4-byte length prefix before the bytes inside a larger
    /// stream.
    /// </summary>
    internal class FfiConverterString: FfiConverter<String, RustBuffer> {
        // Note: we don't inherit from FfiConverterRustBuffer, because we use a
        // special encoding when lowering/lifting.  We can use `RustBuffer.len` to
        // store our length and avoid writing it out to the buffer.
        public override string Lift(RustBuffer value) {
            // The finally block frees the buffer even if the length conversion or the decoding
            // throws, so the caller must not touch the buffer after Lift returns.
            try {
                // Convert.ToInt32 throws OverflowException if len is outside the int range instead
                // of truncating it; the buffer is still freed.
                byte[] utf8Bytes = value.AsStream().ReadBytes(Convert.ToInt32(value.len));
                return Encoding.UTF8.GetString(utf8Bytes);
            } finally {
                RustBuffer.Free(value);
            }
        }

        public override string Read(BigEndianStream stream) {
            // The prefix is a byte count, not a character count: "é" is read as length 2 followed
            // by two bytes.
            var length = stream.ReadInt();
            byte[] bytes = stream.ReadBytes(length);
            return Encoding.UTF8.GetString(bytes);
        }

        public override RustBuffer Lower(string value) {
            // No length prefix is written here. The buffer is requested with exactly the UTF-8
            // byte count, so an empty string asks for zero bytes.
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(value);
            RustBuffer buf = RustBuffer.Alloc(utf8Bytes.Length);
            buf.AsWriteableStream().WriteBytes(utf8Bytes);
            return buf;
        }

        public override int AllocationSize(string value) {
            // Counts UTF-8 bytes, not chars. For "héllo" that is 6 bytes, so the result is 4 + 6 =
            // 10, the prefix plus the bytes that Write emits.
            int size = Encoding.UTF8.GetByteCount(value);
            return 4 + size;
        }

        public override void Write(string value, BigEndianStream stream) {
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(value);
            // The prefix must come before the bytes because Read consumes the length first.
            stream.WriteInt(utf8Bytes.Length);
            stream.WriteBytes(utf8Bytes);
        }

        public static FfiConverterString INSTANCE = new FfiConverterString();
    }

    /// <summary>
    /// Internal so that it does not clash with the program's Amazon.CalmeNix.ILogger where both
    /// namespaces are imported; callers log through LogManager.
    /// </summary>
    internal interface ILogger {
        void ChangeLevel(LogLevel level);
        LogLevel CurrentLevel();
        void Debug(string message);
        void Error(string message);
        void Fatal(string message);
        void Flush();
        void Info(string message);
        string LoggerId();
        void Verbose(string message);
        void Warning(string message);
    }

    /// <summary>
    /// Owns one native logger pointer. The counter and the destroy flag let method calls and
    /// Destroy run on different threads without the pointer being freed while a call still uses it.
    /// </summary>
    public class Logger : ILogger, IDisposable {
        /// <summary>
        /// The stored handle is never passed to native methods directly. Each call receives a clone
        /// from CloneRustArcPtr, and only FreeRustArcPtr hands this value back.
        /// </summary>
        protected IntPtr pointer;
        
        /// <summary>
        /// Stays 0 until Destroy first runs, then becomes 1. This drops the initial reference only
        /// once, even if Destroy, Dispose and the finalizer all run.
        /// </summary>
        private int _wasDestroyed = 0;
        // Initializing to 1 as we start with an implicit reference
        private long _callCounter = 1;

        public Logger(IntPtr pointer) {
            this.pointer = pointer;
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization; it drops
        /// the initial reference the same way.
        /// </summary>
        ~Logger() {
            Destroy();
        }

        protected void FreeRustArcPtr() {
            _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            {
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_free_logger(pointer, ref status);
            });
        }

        /// <summary>
        /// Asks the native side for another reference to the same object. CallWithPointer hands
        /// this copy to each native method instead of the stored pointer.
        /// </summary>
        protected IntPtr CloneRustArcPtr() {
            return _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            {
                return _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_clone_logger(pointer, ref status);
            });
        }

        /// <summary>
        /// Trace: when idle the counter is 1, so Destroy sets the flag, decrements to 0 and frees
        /// at once. During a call the counter is 2, Destroy leaves 1, and the call's
        /// DecrementCallCounter reaches 0 and frees. A second Destroy fails the flag check and does
        /// nothing.
        /// </summary>
        public void Destroy() {
            // Only decrement a positive wasDestroyed and check that the prior value was 0 and callCounter is 0.
            if ((Interlocked.CompareExchange(ref _wasDestroyed, 1, 0) == 0) && (Interlocked.Decrement(ref _callCounter) == 0)) {
                FreeRustArcPtr();
            }
        }

        public void Dispose() {
            Destroy();
            // Destroy is already idempotent through the flag, so this only removes the finalizer's
            // extra work.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Compare-and-swap loop. It reads the counter, refuses 0 (already freed) and long.MaxValue
        /// (would wrap), and retries when another thread changed the value between the read and the
        /// swap.
        /// </summary>
        private void IncrementCallCounter() {
            long count;
            do {
                count = Interlocked.Read(ref _callCounter);
                // Zero means the native pointer has been freed, so no new call may start.
                if (count == 0L) {
                    throw new System.ObjectDisposedException($"'{GetType().Name}' object has already been destroyed");
                }

                if (count == long.MaxValue) {
                    throw new System.OverflowException($"'{GetType().Name}' call counter would overflow");
                }
                if (Interlocked.CompareExchange(ref _callCounter, count + 1L, count) == count) {
                    return;
                }
            }
            while(true);
        }

        private void DecrementCallCounter() {
            // Reaching zero here means Destroy ran while this call was active; the last call to
            // finish frees the pointer.
            if (Interlocked.Decrement(ref _callCounter) == 0) {
                FreeRustArcPtr();
            }
        }

        /// <summary>
        /// Wraps every native call. The counter is raised before cloning, so Destroy cannot free
        /// the pointer mid-call. The finally block lowers it even when the action or the native
        /// call throws.
        /// </summary>
        internal void CallWithPointer(Action<IntPtr> action) {
            IncrementCallCounter();
            try {
                action(CloneRustArcPtr());
            } finally {
                DecrementCallCounter();
            }
        }

        /// <summary>
        /// Works like the Action overload and returns the function's result once the counter is
        /// lowered.
        /// </summary>
        internal T CallWithPointer<T>(Func<IntPtr, T> func) {
            IncrementCallCounter();
            try {
                return func(CloneRustArcPtr());
            } finally {
                DecrementCallCounter();
            }
        }
        public void ChangeLevel(LogLevel level) {
            // The level is lowered by FfiConverterTypeLogLevel inside the callback, after the
            // counter is raised and the pointer cloned.
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_change_level((System.IntPtr)thisPtr, 
                    FfiConverterTypeLogLevel.INSTANCE.Lower(level), ref _status)
);
            });
        }
        
        /// <summary>
        /// The native return value is lifted into a LogLevel by the log-level converter before
        /// CallWithPointer lowers the counter.
        /// </summary>
        public LogLevel CurrentLevel() {
            return this.CallWithPointer(thisPtr => {
                return FfiConverterTypeLogLevel.INSTANCE.Lift(_UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
    _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_current_level((System.IntPtr)thisPtr, ref _status)
));
            });
        }
        
        /// <summary>
        /// The message becomes a UTF-8 RustBuffer through FfiConverterString.Lower. A null message
        /// makes Encoding.UTF8.GetBytes throw before the native call, and the counter is still
        /// lowered by the finally block.
        /// </summary>
        public void Debug(string message) {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_debug((System.IntPtr)thisPtr, 
                    FfiConverterString.INSTANCE.Lower(message), ref _status)
);
            });
        }
        
        /// <summary>
        /// Follows the same path as Debug, through the native error entry point.
        /// </summary>
        public void Error(string message) {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_error((System.IntPtr)thisPtr, 
                    FfiConverterString.INSTANCE.Lower(message), ref _status)
);
            });
        }
        
        /// <summary>
        /// Follows the same path as Debug, through the native fatal entry point.
        /// </summary>
        public void Fatal(string message) {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_fatal((System.IntPtr)thisPtr, 
                    FfiConverterString.INSTANCE.Lower(message), ref _status)
);
            });
        }
        
        /// <summary>
        /// Takes no argument; only the cloned pointer and the status record cross to the native
        /// side.
        /// </summary>
        public void Flush() {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_flush((System.IntPtr)thisPtr, ref _status)
);
            });
        }
        
        /// <summary>
        /// Follows the same path as Debug, through the native info entry point.
        /// </summary>
        public void Info(string message) {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_info((System.IntPtr)thisPtr, 
                    FfiConverterString.INSTANCE.Lower(message), ref _status)
);
            });
        }
        
        /// <summary>
        /// FfiConverterString.Lift reads and frees the returned buffer, so the caller gets a
        /// managed string copy.
        /// </summary>
        public string LoggerId() {
            return this.CallWithPointer(thisPtr => {
                return FfiConverterString.INSTANCE.Lift(_UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
    _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_logger_id((System.IntPtr)thisPtr, ref _status)
));
            });
        }
        
        /// <summary>
        /// Follows the same path as Debug, through the native verbose entry point.
        /// </summary>
        public void Verbose(string message) {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_verbose((System.IntPtr)thisPtr, 
                    FfiConverterString.INSTANCE.Lower(message), ref _status)
);
            });
        }
        
        /// <summary>
        /// Follows the same path as Debug, through the native warning entry point.
        /// </summary>
        public void Warning(string message) {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_logger_warning((System.IntPtr)thisPtr, 
                    FfiConverterString.INSTANCE.Lower(message), ref _status)
);
            });
        }
        
    }

    /// <summary>
    /// Passes Logger handles as pointers. Lower hands over a fresh clone, and Lift wraps a received
    /// pointer in a new Logger whose counter starts at 1.
    /// </summary>
    internal class FfiConverterTypeLogger: FfiConverter<Logger, System.IntPtr> {
        public override System.IntPtr Lower(Logger value) {
            // Going through CallWithPointer raises the counter while cloning, so lowering a
            // destroyed Logger throws ObjectDisposedException instead of cloning a freed pointer.
            return value.CallWithPointer(thisPtr => {
                return thisPtr;
            });
        }

        public override Logger Lift(System.IntPtr value) {
            // Each Lift creates a separate wrapper, so two lifts of the same native object give
            // two Logger instances, and each must be disposed.
            return new Logger(value);
        }

        public override Logger Read(BigEndianStream stream) {
            // Pointers travel in the stream as 64-bit values, which is why AllocationSize returns
            // 8 on every platform.
            return Lift(new System.IntPtr(stream.ReadLong()));
        }

        public override int AllocationSize(Logger value) {
            return 8;
        }

        public override void Write(Logger value, BigEndianStream stream) {
            // Writes a cloned pointer, not the stored one.
            stream.WriteLong(Lower(value).ToInt64());
        }

        public static FfiConverterTypeLogger INSTANCE = new FfiConverterTypeLogger();
    }
    public interface ILoggerFactory {
        void Dispose(string loggerId);
        void DisposeAll();
        Logger? Get(string loggerId);
        Logger GetOrCreate(string loggerId, LoggerContext context);
    }

    /// <summary>
    /// Uses the same reference-counted handle pattern as Logger, around a native logger factory;
    /// its methods take string ids and return Logger wrappers.
    /// </summary>
    public class LoggerFactory : ILoggerFactory, IDisposable {
        protected IntPtr pointer;
        
        private int _wasDestroyed = 0;
        // Initializing to 1 as we start with an implicit reference
        private long _callCounter = 1;

        public LoggerFactory(IntPtr pointer) {
            this.pointer = pointer;
        }

        ~LoggerFactory() {
            Destroy();
        }

        protected void FreeRustArcPtr() {
            _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            {
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_free_loggerfactory(pointer, ref status);
            });
        }

        protected IntPtr CloneRustArcPtr() {
            return _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            {
                return _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_clone_loggerfactory(pointer, ref status);
            });
        }

        /// <summary>
        /// Follows the same one-time flag and counter rule as Logger.Destroy.
        /// </summary>
        public void Destroy() {
            // Only decrement a positive wasDestroyed and check that the prior value was 0 and callCounter is 0.
            if ((Interlocked.CompareExchange(ref _wasDestroyed, 1, 0) == 0) && (Interlocked.Decrement(ref _callCounter) == 0)) {
                FreeRustArcPtr();
            }
        }

        public void Dispose() {
            Destroy();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the same retry loop as Logger. This counter belongs to the factory handle only, not
        /// to any Logger it returns.
        /// </summary>
        private void IncrementCallCounter() {
            long count;
            do {
                count = Interlocked.Read(ref _callCounter);
                if (count == 0L) {
                    throw new System.ObjectDisposedException($"'{GetType().Name}' object has already been destroyed");
                }

                if (count == long.MaxValue) {
                    throw new System.OverflowException($"'{GetType().Name}' call counter would overflow");
                }
                if (Interlocked.CompareExchange(ref _callCounter, count + 1L, count) == count) {
                    return;
                }
            }
            while(true);
        }

        private void DecrementCallCounter() {
            if (Interlocked.Decrement(ref _callCounter) == 0) {
                FreeRustArcPtr();
            }
        }

        internal void CallWithPointer(Action<IntPtr> action) {
            IncrementCallCounter();
            try {
                action(CloneRustArcPtr());
            } finally {
                DecrementCallCounter();
            }
        }

        internal T CallWithPointer<T>(Func<IntPtr, T> func) {
            IncrementCallCounter();
            try {
                return func(CloneRustArcPtr());
            } finally {
                DecrementCallCounter();
            }
        }
        /// <summary>
        /// This is not the IDisposable Dispose. It passes an id to the native factory and leaves
        /// this handle's counter and destroy flag untouched.
        /// </summary>
        public void Dispose(string loggerId) {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_loggerfactory_dispose((System.IntPtr)thisPtr, 
                    FfiConverterString.INSTANCE.Lower(loggerId), ref _status)
);
            });
        }
        
        /// <summary>
        /// Acts only on the native side. Logger wrappers already handed out keep their own pointers
        /// and counters, so each still needs Dispose.
        /// </summary>
        public void DisposeAll() {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_loggerfactory_dispose_all((System.IntPtr)thisPtr, ref _status)
);
            });
        }
        
        /// <summary>
        /// The return type is nullable; FfiConverterOptionalTypeLogger turns the native result into
        /// either null or a Logger.
        /// </summary>
        public Logger? Get(string loggerId) {
            return this.CallWithPointer(thisPtr => {
                return FfiConverterOptionalTypeLogger.INSTANCE.Lift(_UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
    _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_loggerfactory_get((System.IntPtr)thisPtr, 
        FfiConverterString.INSTANCE.Lower(loggerId), ref _status)
));
            });
        }
        
        /// <summary>
        /// The id and the context are both lowered before the native call. The returned pointer
        /// becomes a new Logger through FfiConverterTypeLogger.Lift, so repeated calls with one id
        /// give separate wrappers.
        /// </summary>
        public Logger GetOrCreate(string loggerId, LoggerContext context) {
            return this.CallWithPointer(thisPtr => {
                return FfiConverterTypeLogger.INSTANCE.Lift(_UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
    _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_loggerfactory_get_or_create((System.IntPtr)thisPtr, 
        FfiConverterString.INSTANCE.Lower(loggerId), FfiConverterTypeLoggerContext.INSTANCE.Lower(context), ref _status)
));
            });
        }
        
    }

    /// <summary>
    /// Mirrors FfiConverterTypeLogger for factory handles: Lower clones under the counter, Lift
    /// builds a new LoggerFactory, and the stream form is an 8-byte value.
    /// </summary>
    internal class FfiConverterTypeLoggerFactory: FfiConverter<LoggerFactory, System.IntPtr> {
        public override System.IntPtr Lower(LoggerFactory value) {
            return value.CallWithPointer(thisPtr => {
                return thisPtr;
            });
        }

        public override LoggerFactory Lift(System.IntPtr value) {
            return new LoggerFactory(value);
        }

        public override LoggerFactory Read(BigEndianStream stream) {
            return Lift(new System.IntPtr(stream.ReadLong()));
        }

        public override int AllocationSize(LoggerFactory value) {
            return 8;
        }

        public override void Write(LoggerFactory value, BigEndianStream stream) {
            stream.WriteLong(Lower(value).ToInt64());
        }

        public static FfiConverterTypeLoggerFactory INSTANCE = new FfiConverterTypeLoggerFactory();
    }
    public interface IMetricsManager {
        void Dispose(string recorderId);
        void DisposeAll();
        void FlushAll();
        MetricsRecorder? Get(string recorderId);
        MetricsRecorder GetOrCreate(string recorderId, MetricsRecorderContext context);
    }

    /// <summary>
    /// Uses the same handle pattern again, around a native metrics manager that returns
    /// MetricsRecorder wrappers by id.
    /// </summary>
    public class MetricsManager : IMetricsManager, IDisposable {
        protected IntPtr pointer;
        
        private int _wasDestroyed = 0;
        // Initializing to 1 as we start with an implicit reference
        private long _callCounter = 1;

        public MetricsManager(IntPtr pointer) {
            this.pointer = pointer;
        }

        ~MetricsManager() {
            Destroy();
        }

        protected void FreeRustArcPtr() {
            _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            {
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_free_metricsmanager(pointer, ref status);
            });
        }

        protected IntPtr CloneRustArcPtr() {
            return _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            {
                return _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_clone_metricsmanager(pointer, ref status);
            });
        }

        /// <summary>
        /// Follows the same one-time flag and counter rule as Logger.Destroy; recorders obtained
        /// from this manager are not released by it.
        /// </summary>
        public void Destroy() {
            // Only decrement a positive wasDestroyed and check that the prior value was 0 and callCounter is 0.
            if ((Interlocked.CompareExchange(ref _wasDestroyed, 1, 0) == 0) && (Interlocked.Decrement(ref _callCounter) == 0)) {
                FreeRustArcPtr();
            }
        }

        public void Dispose() {
            Destroy();
            GC.SuppressFinalize(this);
        }

        private void IncrementCallCounter() {
            long count;
            do {
                count = Interlocked.Read(ref _callCounter);
                if (count == 0L) {
                    throw new System.ObjectDisposedException($"'{GetType().Name}' object has already been destroyed");
                }

                if (count == long.MaxValue) {
                    throw new System.OverflowException($"'{GetType().Name}' call counter would overflow");
                }
                if (Interlocked.CompareExchange(ref _callCounter, count + 1L, count) == count) {
                    return;
                }
            }
            while(true);
        }

        private void DecrementCallCounter() {
            if (Interlocked.Decrement(ref _callCounter) == 0) {
                FreeRustArcPtr();
            }
        }

        internal void CallWithPointer(Action<IntPtr> action) {
            IncrementCallCounter();
            try {
                action(CloneRustArcPtr());
            } finally {
                DecrementCallCounter();
            }
        }

        internal T CallWithPointer<T>(Func<IntPtr, T> func) {
            IncrementCallCounter();
            try {
                return func(CloneRustArcPtr());
            } finally {
                DecrementCallCounter();
            }
        }
        /// <summary>
        /// Works like LoggerFactory.Dispose(string): it affects the named recorder on the native
        /// side, not this handle.
        /// </summary>
        public void Dispose(string recorderId) {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_dispose((System.IntPtr)thisPtr, 
                    FfiConverterString.INSTANCE.Lower(recorderId), ref _status)
);
            });
        }
        
        public void DisposeAll() {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_dispose_all((System.IntPtr)thisPtr, ref _status)
);
            });
        }
        
        /// <summary>
        /// Takes no arguments; only the cloned pointer and the status record cross over.
        /// </summary>
        public void FlushAll() {
            this.CallWithPointer(thisPtr => {
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_flush_all((System.IntPtr)thisPtr, ref _status)
);
            });
        }
        
        /// <summary>
        /// The nullable result comes from FfiConverterOptionalTypeMetricsRecorder.
        /// </summary>
        public MetricsRecorder? Get(string recorderId) {
            return this.CallWithPointer(thisPtr => {
                return FfiConverterOptionalTypeMetricsRecorder.INSTANCE.Lift(_UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
    _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_get((System.IntPtr)thisPtr, 
        FfiConverterString.INSTANCE.Lower(recorderId), ref _status)
));
            });
        }
        
        /// <summary>
        /// The context is lowered by FfiConverterTypeMetricsRecorderContext together with the id,
        /// and FfiConverterTypeMetricsRecorder lifts the returned pointer.
        /// </summary>
        public MetricsRecorder GetOrCreate(string recorderId, MetricsRecorderContext context) {
            return this.CallWithPointer(thisPtr => {
                return FfiConverterTypeMetricsRecorder.INSTANCE.Lift(_UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
    _UniFFILib.uniffi_peldatra_euc_clients_telemetry_fn_method_metricsmanager_get_or_create((System.IntPtr)thisPtr, 
        FfiConverterString.INSTANCE.Lower(recorderId), FfiConverterTypeMetricsRecorderContext.INSTANCE.Lower(context), ref _status)
));
            });
        }
        
    }
}
#pragma warning restore 8625
