using Amazon.CalmeNix.Generated;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Tests.App;

/// <summary>Keeps what the program logs so a test can see that a fault was reported.</summary>
internal sealed class RecordingLogger : ILogger
{
    public List<string> Warnings { get; } = new();
    public void Verbose(string template, params object?[] args) { }
    public void Debug(string template, params object?[] args) { }
    public void Info(string template, params object?[] args) { }
    public void Warning(string template, params object?[] args) { lock (Warnings) Warnings.Add(template); }
    public void Error(string template, params object?[] args) { lock (Warnings) Warnings.Add(template); }
    public void ChangeLevel(LogLevel level) { }
}

/// <summary>A temp app-data folder and the settings service as AppBootstrap registers it, on that folder.</summary>
public abstract class AppDataTest : IDisposable
{
    internal readonly string Folder = Directory.CreateTempSubdirectory("app-").FullName;
    internal readonly RecordingLogger Logger = new();

    internal SettingsService NewSettings() =>
        new(new JsonSettingsSerializer(), Logger, new WeakReferenceMessenger(),
            Path.Combine(Folder, "UserSettings.WorkSpacesPersonal.json"));

    public void Dispose() => Directory.Delete(Folder, recursive: true);
}
