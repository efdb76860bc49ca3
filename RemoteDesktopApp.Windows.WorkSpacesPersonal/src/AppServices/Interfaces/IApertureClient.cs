/*
 * Fetches a feedback form template by category, name, version and locale, and submits a filled
 * Form, reporting success as a bool. ApertureEndpointMode picks Beta or Prod.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;

public interface IApertureClient
{
    Task<FormTemplate> GetFormTemplateAsync(string category, string name, string version, string locale, CancellationToken cancellationToken = default);
    Task<bool> SubmitAsync(Form form, CancellationToken cancellationToken = default);
}

public enum ApertureEndpointMode
{
    Beta,
    Prod
}
