/*
 * Supplies feedback context for an in-session connection: fixed platform and service labels, the
 * current client version, and the region key and session id given at construction.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    internal sealed class InSessionFeedbackContextProvider : IFeedbackContextProvider
    {
        private readonly string? _regionKey;
        private readonly string _sessionId;

        /// <summary>
        /// The session id must be non-blank, while a null region key is accepted and passed through
        /// as a null Region.
        /// </summary>
        public InSessionFeedbackContextProvider(string? regionKey, string sessionId)
        {
            ThrowIf.Argument.IsNullOrWhitespace(sessionId, nameof(sessionId));
            _regionKey = regionKey;
            _sessionId = sessionId;
        }

        public FeedbackContext BuildContext()
        {
            return new FeedbackContext
            {
                ClientVersion = ClientVersionHelper.GetClientVersion(),
                Platform = "Windows",
                Service = "WSP-InSession",
                Region = _regionKey,
                SessionId = _sessionId
            };
        }
    }
}
