namespace Kompas.Mcp.Core.Vision;

/// <summary>Слова ракурса снимка.</summary>
public static class SnapshotViews
{
    /// <summary>current | front | rear | top | bottom | left | right | iso; пусто — current.</summary>
    public static SnapshotView Parse(string? view)
    {
        if (string.IsNullOrWhiteSpace(view)) return SnapshotView.Current;
        string[] names = Enum.GetNames<SnapshotView>();
        return names.Contains(view.Trim(), StringComparer.OrdinalIgnoreCase)
            ? Enum.Parse<SnapshotView>(view.Trim(), true)
            : throw new ArgumentException($"Неизвестный ракурс '{view}'. Допустимо: "
                + string.Join(" | ", names.Select(n => n.ToLowerInvariant())) + ".");
    }
}
