/*
 * Settable cookie attributes with no behaviour of their own; Expires is nullable, so a cookie can
 * have no expiry time.
 */
using System;

namespace EUCRemoteDesktopLib.Models;

public class WebCookie
{
    public string Domain { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    public string Path { get; set; }
    public DateTime? Expires { get; set; }
    public bool HttpOnly { get; set; }
    public bool Secure { get; set; }
}
