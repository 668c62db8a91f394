namespace Kompas.Mcp.Core.Vision;

/// <summary>Слова ракурса снимка.</summary>
public static class SnapshotViews
{
    /// <summary>current | front | rear | top | bottom | left | right | iso; пусто — current.</summary>
    public static SnapshotView Parse(string? view)
    {
        string[] names = [.. Enum.GetNames<SnapshotView>().Select(n => n.ToLowerInvariant())];
        int k = string.IsNullOrWhiteSpace(view) ? 0 : Array.IndexOf(names, view.Trim().ToLowerInvariant());
        return k >= 0 ? (SnapshotView)k : throw new ArgumentException($"Неизвестный ракурс '{view}'. Допустимо: {string.Join(" | ", names)}.");
    }
}
