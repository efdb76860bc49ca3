/*
 * Carries four client-description strings across the foreign boundary as one buffer: Write emits
 * them in declaration order, Read consumes them in that same order, and AllocationSize sums each
 * field's encoded size beforehand.
 */
namespace Amazon.CalmeNix.Generated;
public record ClientInfo (
    string clientType, 
    string version, 
    string platform, 
    string platformVersion
) {

}
class FfiConverterTypeClientInfo: FfiConverterRustBuffer<ClientInfo> {
    public static FfiConverterTypeClientInfo INSTANCE = new FfiConverterTypeClientInfo();

    public override ClientInfo Read(BigEndianStream stream) {
        // Arguments are evaluated left to right, so each Read takes the next string that Write
        // produced; changing the field order means changing Write to match.
        return new ClientInfo(
            FfiConverterString.INSTANCE.Read(stream),
            FfiConverterString.INSTANCE.Read(stream),
            FfiConverterString.INSTANCE.Read(stream),
            FfiConverterString.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(ClientInfo value) {
        // The total is the sum of the four string encodings, which is exactly what Write emits.
        return
            FfiConverterString.INSTANCE.AllocationSize(value.clientType) +
            FfiConverterString.INSTANCE.AllocationSize(value.version) +
            FfiConverterString.INSTANCE.AllocationSize(value.platform) +
            FfiConverterString.INSTANCE.AllocationSize(value.platformVersion);
    }

    public override void Write(ClientInfo value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.clientType, stream);
            FfiConverterString.INSTANCE.Write(value.version, stream);
            FfiConverterString.INSTANCE.Write(value.platform, stream);
            FfiConverterString.INSTANCE.Write(value.platformVersion, stream);
    }
}
