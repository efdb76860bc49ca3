using System.Collections.Generic;

namespace EUCRemoteDesktopLib.Services
{
    /// <summary>
    /// Keeps track of recently used session ids.
    /// </summary>
    public interface ISessionHistoryProvider
    {
        /// <summary>
        /// Records a session id so it can later be listed as a recent session.
        /// </summary>
        void AppendSessionId(string sessionId);

        /// <summary>
        /// Returns the recorded sessions as history entries.
        /// </summary>
        List<SessionHistoryEntry> GetRecentSessions();
    }
}
