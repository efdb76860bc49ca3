/*
 * Launch details of an application: the executable path, plus optional parameters and working
 * directory.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class ExecutableDetails
    {
        public string? ExecutableParameters { get; set; }
        public string ExecutablePath { get; set; } = null!;
        public string? WorkingDirectory { get; set; }
    }
}
