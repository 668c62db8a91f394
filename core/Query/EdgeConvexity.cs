namespace Kompas.Mcp.Core.Query;

/// <summary>Выпуклость ребра: convex | concave | smooth.</summary>
public static class EdgeConvexity
{
    private static readonly string[] Words = ["convex", "concave", "smooth"];

    /// <summary>Слово выпуклости в нижнем регистре; пусто — null (без отбора).</summary>
    public static string? Parse(string? convexity)
    {
        if (string.IsNullOrWhiteSpace(convexity)) return null;
        string word = convexity.Trim().ToLowerInvariant();
        return Words.Contains(word)
            ? word
            : throw new ArgumentException($"Неизвестная выпуклость '{convexity}'. Допустимо: convex | concave | smooth.");
    }
}
