using System.Text.Json.Serialization;
namespace EUCRemoteDesktopLib.Models.ClientCustomization;

/// <summary>
/// BrowserType defines the browsers that will be supported by the add-in embedded.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item>
/// <term>Chrome(1)</term>
/// <description>Chrome.</description>
/// </item>
/// <item>
/// <term>Firefox(2)</term>
/// <description>Fireflox.</description>
/// </item>
/// <item>
/// <term>Edge(3)</term>
/// <description>Edge.</description>
/// </item>
/// <item>
/// <term>Embed(4)</term> 
/// <description>The client's embedded web browser, eg. Connect client's embedded browser.</description>
/// </item>
/// </list>
/// </remarks>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum BrowserType
{
    /// <summary>
    /// Values start at 1, so a default of 0 matches no browser.
    /// </summary>
    Chrome = 1,
    Firefox = 2,
    Edge = 3,
    Embed = 4
}
