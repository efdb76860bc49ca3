/*
 * Two protocol values, Highlander = 0 and DCV = 1.
 */
namespace EUCRemoteDesktopLib.Models;

public enum Protocols {
    Highlander,
    DCV
}
