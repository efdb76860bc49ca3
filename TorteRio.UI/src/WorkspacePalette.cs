namespace TorteRio.UI;

/// <summary>
/// Palette for session workspace tags. Assignment is first-in-first-out: on create, the first entry not already used by a
/// session is chosen; deleting a session frees its colour for reuse by the next create.
/// </summary>
public static class WorkspacePalette
{
    /// <summary>
    /// Entries are #RRGGBB strings in a fixed order. Reordering changes which colour a given slot
    /// gets.
    /// </summary>
    public static IReadOnlyList<string> Colors { get; } = new[]
    {
        "#0078D4",
        "#01A88D",
        "#8764B8",
        "#D83B01",
        "#CA5010",
        "#E3008C",
        "#4F6BED",
        "#059669",
        "#986F0B",
        "#6B6B6B"
    };

    /// <summary>
    /// The colour for slot <paramref name="index"/>; indexes past the end wrap around the palette.
    /// </summary>
    public static string Pick(int index) => Colors[index % Colors.Count];
}
