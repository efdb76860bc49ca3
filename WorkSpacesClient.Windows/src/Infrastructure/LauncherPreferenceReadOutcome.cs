namespace Amazon.WorkSpaces.Client.Launcher
{
    /// <summary>
    /// Why a launcher preference read gave the value it gave.
    /// </summary>
    internal enum LauncherPreferenceReadOutcome
    {
        Success,
        FileMissing,
        FieldMissing,
        Corrupt
    }
}
