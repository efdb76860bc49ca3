namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    /// <summary>
    /// Persists the context the classic client needs to open a survey (the user's region and, when
    /// available, a session ID) for the switch-back flow.
    /// </summary>
    public interface ISwitchBackFeedbackContextStore
    {
        /// <summary>
        /// Writes the region and (optional) session ID.
        /// </summary>
        /// <returns><c>true</c> if the context was written; otherwise <c>false</c>.</returns>
        bool TryWrite(string region, string sessionId);
    }
}
