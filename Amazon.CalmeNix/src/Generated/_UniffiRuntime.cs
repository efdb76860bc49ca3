using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Amazon.CalmeNix.Generated;

/// <summary>
/// A byte buffer owned by the native library: capacity and len are 64-bit, data points at native
/// memory. Buffers are allocated and freed only through the library's rustbuffer functions.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RustBuffer {
    public ulong capacity;
    public ulong len;
    public IntPtr data;

    public static RustBuffer Alloc(int size) {
        return _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) => {
            var buffer = _UniFFILib.ffi_peldatra_euc_clients_telemetry_rustbuffer_alloc(Convert.ToUInt64(size), ref status);
            if (size > 0 && buffer.data == IntPtr.Zero) {
                throw new InternalException($"RustBuffer.Alloc() returned null data pointer (size={size})");
            }
            return buffer;
        });
    }

    public static void Free(RustBuffer buffer) {
        _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            _UniFFILib.ffi_peldatra_euc_clients_telemetry_rustbuffer_free(buffer, ref status));
    }

    /// <summary>Reads the len bytes the buffer holds.</summary>
    public BigEndianStream AsStream() {
        unsafe {
            return new BigEndianStream(new UnmanagedMemoryStream((byte*)data.ToPointer(), Convert.ToInt64(len)));
        }
    }

    /// <summary>Writes from the start of the buffer, up to its capacity.</summary>
    public BigEndianStream AsWriteableStream() {
        unsafe {
            return new BigEndianStream(new UnmanagedMemoryStream((byte*)data.ToPointer(), 0, Convert.ToInt64(capacity), FileAccess.Write));
        }
    }
}

/// <summary>
/// Filled in by every native call: code 0 is success, 1 an error the interface declares, 2 a
/// panic whose message is in error_buf.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct UniffiRustCallStatus {
    public sbyte code;
    public RustBuffer error_buf;

    public bool IsSuccess() => code == 0;
    public bool IsError() => code == 1;
    public bool IsPanic() => code == 2;
}

/// <summary>Big-endian reader and writer over a buffer's bytes, as the converters lay them out.</summary>
internal class BigEndianStream {
    private readonly Stream stream;

    public BigEndianStream(Stream stream) {
        this.stream = stream;
    }

    public bool HasRemaining() => (stream.Length - stream.Position) > 0;

    public byte ReadByte() {
        var value = stream.ReadByte();
        if (value < 0) {
            throw new InternalException("read past the end of the buffer");
        }
        return (byte)value;
    }

    public sbyte ReadSByte() => (sbyte)ReadByte();

    public byte[] ReadBytes(int length) {
        var bytes = new byte[length];
        stream.ReadExactly(bytes, 0, length);
        return bytes;
    }

    public int ReadInt() => (int)ReadUInt64(4);
    public long ReadLong() => (long)ReadUInt64(8);
    public double ReadDouble() => BitConverter.Int64BitsToDouble(ReadLong());

    private ulong ReadUInt64(int width) {
        ulong value = 0;
        for (var i = 0; i < width; i++) {
            value = (value << 8) | ReadByte();
        }
        return value;
    }

    public void WriteByte(byte value) => stream.WriteByte(value);
    public void WriteSByte(sbyte value) => stream.WriteByte((byte)value);
    public void WriteBytes(byte[] value) => stream.Write(value, 0, value.Length);
    public void WriteInt(int value) => WriteUInt64((uint)value, 4);
    public void WriteLong(long value) => WriteUInt64((ulong)value, 8);
    public void WriteDouble(double value) => WriteLong(BitConverter.DoubleToInt64Bits(value));

    private void WriteUInt64(ulong value, int width) {
        for (var shift = (width - 1) * 8; shift >= 0; shift -= 8) {
            stream.WriteByte((byte)(value >> shift));
        }
    }
}

/// <summary>
/// Lift and Lower cross the boundary by value; Read, Write and AllocationSize place the value
/// inside a larger buffer.
/// </summary>
internal abstract class FfiConverter<CsType, FfiType> {
    public abstract CsType Lift(FfiType value);
    public abstract FfiType Lower(CsType value);
    public abstract CsType Read(BigEndianStream stream);
    public abstract int AllocationSize(CsType value);
    public abstract void Write(CsType value, BigEndianStream stream);

    public RustBuffer LowerIntoRustBuffer(CsType value) {
        var size = AllocationSize(value);
        var buffer = RustBuffer.Alloc(size);
        try {
            var stream = buffer.AsWriteableStream();
            Write(value, stream);
            buffer.len = Convert.ToUInt64(size);
            return buffer;
        } catch {
            RustBuffer.Free(buffer);
            throw;
        }
    }

    protected CsType LiftFromRustBuffer(RustBuffer buffer) {
        try {
            var stream = buffer.AsStream();
            var item = Read(stream);
            if (stream.HasRemaining()) {
                throw new InternalException("junk remaining in buffer after lifting, something is very wrong!!");
            }
            return item;
        } finally {
            RustBuffer.Free(buffer);
        }
    }
}

/// <summary>A value that crosses the boundary serialized into a RustBuffer.</summary>
internal abstract class FfiConverterRustBuffer<CsType>: FfiConverter<CsType, RustBuffer> {
    public override CsType Lift(RustBuffer value) => LiftFromRustBuffer(value);
    public override RustBuffer Lower(CsType value) => LowerIntoRustBuffer(value);
}

public class UniffiException: Exception {
    public UniffiException(): base() {}
    public UniffiException(string message): base(message) {}
}

public class UndeclaredErrorException: UniffiException {
    public UndeclaredErrorException(string message): base(message) {}
}

public class InternalException: UniffiException {
    public InternalException(string message): base(message) {}
}

public class UniffiContractVersionException: UniffiException {
    public UniffiContractVersionException(string message): base(message) {}
}

public class UniffiContractChecksumException: UniffiException {
    public UniffiContractChecksumException(string message): base(message) {}
}

/// <summary>The interface declares no error types, so a declared error (code 1) is still unexpected.</summary>
internal class NullCallStatusErrorHandler: CallStatusErrorHandler<UniffiException> {
    public static NullCallStatusErrorHandler INSTANCE = new NullCallStatusErrorHandler();

    public UniffiException Lift(RustBuffer error_buf) {
        RustBuffer.Free(error_buf);
        return new UndeclaredErrorException("library has returned an error not declared in UNIFFI interface file");
    }
}

internal static class _UniffiHelpers {
    public delegate void RustCallAction(ref UniffiRustCallStatus status);
    public delegate U RustCallFunc<out U>(ref UniffiRustCallStatus status);

    /// <summary>
    /// Runs one native call and turns its status into an exception: code 1 through the handler,
    /// code 2 (a panic) into InternalException with the message from error_buf.
    /// </summary>
    public static U RustCallWithError<U, E>(CallStatusErrorHandler<E> errorHandler, RustCallFunc<U> callback)
        where E: UniffiException
    {
        var status = new UniffiRustCallStatus();
        var result = callback(ref status);
        if (status.IsSuccess()) {
            return result;
        } else if (status.IsError()) {
            throw errorHandler.Lift(status.error_buf);
        } else if (status.IsPanic()) {
            // A panic may carry its message; without one there is nothing to free.
            if (status.error_buf.len > 0) {
                throw new InternalException(FfiConverterString.INSTANCE.Lift(status.error_buf));
            } else {
                throw new InternalException("Rust panic");
            }
        } else {
            throw new InternalException($"Unknown rust call status: {status.code}");
        }
    }

    public static U RustCall<U>(RustCallFunc<U> callback) {
        return RustCallWithError(NullCallStatusErrorHandler.INSTANCE, callback);
    }

    public static void RustCall(RustCallAction callback) {
        RustCall<bool>((ref UniffiRustCallStatus status) => {
            callback(ref status);
            return false;
        });
    }
}
