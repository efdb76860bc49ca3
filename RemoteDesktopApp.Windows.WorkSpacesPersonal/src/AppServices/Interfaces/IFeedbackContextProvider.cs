/*
 * Builds a FeedbackContext synchronously from no arguments; IFeedbackService.SubmitFeedbackAsync
 * takes such a context.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;

public interface IFeedbackContextProvider
{
    FeedbackContext BuildContext();
}
