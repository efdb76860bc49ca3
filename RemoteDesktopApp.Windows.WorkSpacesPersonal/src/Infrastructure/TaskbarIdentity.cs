using System.IO;
using System.Runtime.InteropServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// The process's taskbar identity. In the unified layout this program is installed in the
/// classic launcher's <c>NewExperience</c> folder, beside <c>workspaces.exe</c>, and every launch
/// goes through the launcher. There the process takes the launcher's explicit AppUserModelID, so
/// its windows group with the launcher's pinned shortcut and the pin starts the launcher again.
/// </summary>
internal static class TaskbarIdentity
{
    private const string NewExperienceFolderName = "NewExperience";

    /// <summary>The display name as an AppUserModelID, which takes no spaces.</summary>
    internal static readonly string AppUserModelId = ApplicationConstants.ApplicationDisplayName.Replace(' ', '.');

    /// <summary>True once <see cref="Initialize"/> found the unified layout and set the identity.</summary>
    public static bool IsUnifiedLayout { get; private set; }

    /// <summary>Must run before the first window is created; windows created earlier keep the default identity.</summary>
    public static void Initialize()
    {
        try
        {
            var exeDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var unified = exeDir.Name.Equals(NewExperienceFolderName, StringComparison.OrdinalIgnoreCase)
                && exeDir.Parent is not null
                && File.Exists(Path.Combine(exeDir.Parent.FullName, ApplicationConstants.LauncherExecutableName));
            if (unified)
            {
                SetCurrentProcessExplicitAppUserModelID(AppUserModelId);
            }
            IsUnifiedLayout = unified;
        }
        catch (Exception)
        {
            // Without the shared identity the program still runs, in its own taskbar group.
            IsUnifiedLayout = false;
        }
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void SetCurrentProcessExplicitAppUserModelID(string appId);
}
