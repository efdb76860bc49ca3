using System.Text.Json.Serialization;
namespace EUCRemoteDesktopLib.Models.ClientCustomization;

/// <summary>
/// AutoClose defines the addin closing rule
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item>
/// <term>None</term>
/// <description>The add-in will never be automatically closed.</description>
/// </item>
/// <item>
/// <term>OnConnect</term>
/// <description>After session connected, close when button is clicked.</description>
/// </item>
/// <item>
/// <term>OnDisconnect</term>
/// <description>After session settled, close when button is clicked.</description>
/// </item>
/// <item>
/// <term>OnAppClose</term>
/// <description>Close when client exited.</description>
/// </item>
/// </list>
/// </remarks>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AutoClose
{
    /// <summary>
    /// Serialized as strings, so member names must match the values in the customization payload.
    /// </summary>
    None,
    OnConnect,
    OnDisconnect,
    OnAppClose,
}
