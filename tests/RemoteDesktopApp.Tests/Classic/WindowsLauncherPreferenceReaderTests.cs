/*
 * Checks how WindowsLauncherPreferenceReader reads UseNewUI from the LauncherPreference.json that
 * ClassicAppData writes into a per-test temp folder. A missing file, a missing field, truncated
 * JSON and a non-boolean value all read as null, each with its own outcome name. False maps to the
 * CLASSIC experience and true to UI_2026.
 */
using WorkSpacesClient.Windows.Infrastructure;

namespace RemoteDesktopApp.Tests.Classic;

public class WindowsLauncherPreferenceReaderTests : ClassicAppData
{
    [UnixTheory]
    [InlineData(null, null, "FileMissing", null)]
    [InlineData("{\"LauncherHomeRegion\": \"wsfra\"}", null, "FieldMissing", null)]
    [InlineData("{\"UseNewUI\": fa", null, "Corrupt", null)]
    [InlineData("{\"UseNewUI\": \"maybe\"}", null, "Corrupt", null)]
    [InlineData("{\"UseNewUI\": false}", false, "Success", "CLASSIC")]
    [InlineData("{\"UseNewUI\": true}", true, "Success", "UI_2026")]
    public void ReadsUseNewUi(string? json, bool? value, string outcome, string? experience)
    {
        if (json is not null) WritePreference(json);
        var reader = new WindowsLauncherPreferenceReader();

        Assert.Equal(value, reader.ReadUseNewUi(out var actual));
        Assert.Equal(outcome, actual.ToString());
        Assert.Equal(experience, reader.ReadCurrentExperience());
    }

    [UnixFact]
    public void OversizedFile_IsCorrupt_EvenWithAValidValue()
    {
        // The padding alone is MaxPreferenceFileSizeBytes long, so the JSON around it pushes the
        // file over the limit while UseNewUI still parses as true.
        WritePreference("{\"UseNewUI\": true, \"Pad\": \"" + new string(' ', WindowsLauncherPreferenceReader.MaxPreferenceFileSizeBytes) + "\"}");

        Assert.Null(new WindowsLauncherPreferenceReader().ReadUseNewUi(out var outcome));
        Assert.Equal("Corrupt", outcome.ToString());
    }
}
