/*
 * How registration is done. RegistrationCode is 0 and the default.
 */
namespace EUCRemoteDesktopLib.Models;

public enum RegistrationType
{
    RegistrationCode,
    ConnectionAlias
}
