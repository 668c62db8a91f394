using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Vision;

/// <summary>Слова ракурса снимка.</summary>
public static class SnapshotViews
{
    /// <summary>current | front | rear | top | bottom | left | right | iso; пусто — current.</summary>
    public static SnapshotView Parse(string? view) =>
        string.IsNullOrWhiteSpace(view) ? SnapshotView.Current : EnumInput.Parse<SnapshotView>(view, "view");
}
