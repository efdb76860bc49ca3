using System.Text.Json.Serialization;
namespace EUCRemoteDesktopLib.Models.ClientCustomization;
/// <summary>
/// AddInType defines AddIn's type
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AddInType
{
    /// <summary>
    /// Serialized by name through JsonStringEnumConverter, so renaming a member changes the JSON.
    /// </summary>
    Custom,
    AmazonConnect,
}
