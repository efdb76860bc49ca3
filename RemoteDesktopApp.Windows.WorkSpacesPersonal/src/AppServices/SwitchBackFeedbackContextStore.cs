using System.IO;
using System.Text.Json;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Writes the Region and SessionId of the current workspace to
/// %LOCALAPPDATA%\Amazon Web Services\Amazon WorkSpaces\SwitchBackFeedbackContext.json, beside the
/// launcher preference file, where the classic client reads (and deletes) it for its switch-back
/// survey.
/// </summary>
internal sealed class SwitchBackFeedbackContextStore : ISwitchBackFeedbackContextStore
{
    private readonly string _filePath;
    private readonly ILogger _logger;

    public SwitchBackFeedbackContextStore(ILogger logger)
        : this(logger, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Amazon Web Services", "Amazon WorkSpaces", ApplicationConstants.SwitchBackFeedbackContextFileName))
    {
    }

    internal SwitchBackFeedbackContextStore(ILogger logger, string filePath)
    {
        _logger = logger;
        _filePath = filePath;
    }

    public bool TryWrite(string region, string sessionId)
    {
        try
        {
            var dir = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            File.WriteAllText(_filePath, JsonSerializer.Serialize(new { Region = region, SessionId = sessionId }));
            _logger.Info("[SwitchBackFeedbackContext] Written");
            return true;
        }
        catch (Exception ex)
        {
            _logger.Warning("[SwitchBackFeedbackContext] WriteFailed exception={ExceptionType} message={Message}", ex.GetType().Name, ex.Message);
            return false;
        }
    }
}
