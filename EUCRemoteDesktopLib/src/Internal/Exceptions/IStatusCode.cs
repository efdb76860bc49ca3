/*
 * Lets an object store and return one integer status code.
 */
namespace EUCRemoteDesktopLib.Internal.Exceptions;

internal interface IStatusCode
{
    void SetCode(int statusCode);
    int GetCode();
}
