namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разделы describe_drawing: objects, view, title_block, requirements.</summary>
public static class DrawingSections
{
    private static readonly string[] All = ["objects", "view", "title_block", "requirements"];

    /// <summary>Разделы через запятую или all; пусто — objects.</summary>
    public static IReadOnlySet<string> Parse(string? sections)
    {
        var words = (sections ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => s.ToLowerInvariant()).ToList();
        if (words.Count == 0)
            return new HashSet<string> { "objects" };
        if (words.Contains("all"))
            return All.ToHashSet();
        var unknown = words.Where(w => !All.Contains(w)).ToList();
        if (unknown.Count > 0)
            throw new ArgumentException($"Неизвестные разделы: {string.Join(", ", unknown)}. Допустимо: {string.Join(" | ", All)} | all.");
        return words.ToHashSet();
    }
}
