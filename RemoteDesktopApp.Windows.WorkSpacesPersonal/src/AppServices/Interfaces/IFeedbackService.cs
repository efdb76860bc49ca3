/*
 * Submits a feedback Form with a FeedbackContext and reports success as a bool; unlike
 * IApertureClient.SubmitAsync, it takes no cancellation token.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;

public interface IFeedbackService
{
    Task<bool> SubmitFeedbackAsync(Form form, FeedbackContext context);
}
