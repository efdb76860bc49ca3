using System.Text.Json.Serialization;
namespace EUCRemoteDesktopLib.Models.ClientCustomization;

/// <summary>
/// AutoLaunch defines the addin launching rule
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item>
/// <term>None</term>
/// <description>Launch on click.</description>
/// </item>
/// <item>
/// <term>OnPreLogin</term>
/// <description>At start, before login, show the login page.</description>
/// </item> 
/// <item>
/// <term>OnConnect</term>
/// <description>After session connected and initial landing page is ready.</description>
/// </item>
/// <item>
/// <term>OnDisconnect</term>
/// <description>After session settled (disconnected).</description>
/// </item>
/// </list>
/// </remarks>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AutoLaunch
{
    /// <summary>
    /// Serialized by name; None is 0 and is what an unset field defaults to.
    /// </summary>
    None,
    OnPreLogin,
    OnConnect,
    OnDisconnect,
}
