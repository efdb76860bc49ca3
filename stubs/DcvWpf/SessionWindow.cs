// Stand-in for the streaming SDK's WPF library (DcvWpf): the window a session streams into.
// Only the members the program uses; it renders nothing.
using System.Windows;

namespace DcvWpf;

public class SessionWindow : Window
{
    private ScalingMode _scalingMode;

    /// <summary>Switches the running session between scaled and native-resolution display.</summary>
    public void ApplyScalingMode(ScalingMode mode)
    {
        _scalingMode = mode;
        Dcv.Log(LogLevel.Info, "SessionWindow", null, "Scaling mode set to {0}", _scalingMode);
    }
}
