/*
 * Holds a list of user sessions and joins the loggable form of each session with commas.
 */
using EUCRemoteDesktopLib.Internal.Utils;

namespace EUCRemoteDesktopLib.Models.Photon
{
    public class GetSessionsModel
    {
        public List<UserSessionModel> Sessions { get; set; } = null!;

        public string ToLoggableString()
        {
            try
            {
                List<string> sessions = [];

                foreach (UserSessionModel session in Sessions)
                {
                    sessions.Add(session.ToLoggableString());
                }

                return string.Join(",", sessions);
            }
            catch (Exception)
            {
                // A null Sessions list, or a failure from any session, turns the whole result into
                // this placeholder.
                return $"<{nameof(GetSessionsModel)}.ToString failed>";
            }
        }
    }
}
