/*
 * Response type with no fields; the submission converter rejects it with a JsonException.
 */
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture
{
    public sealed record FileUploadResponse : Response
    {
    }
}
