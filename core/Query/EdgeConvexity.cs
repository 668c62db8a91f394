/*
 * Normalizes an edge convexity filter by trimming and lowercasing. Any other word throws
 * ArgumentException.
 */
namespace Kompas.Mcp.Core.Query;

/// <summary>Выпуклость ребра: convex | concave | smooth; пусто — null.</summary>
public static class EdgeConvexity
{
    public static string? Parse(string? convexity) => string.IsNullOrWhiteSpace(convexity) ? null
        : convexity.Trim().ToLowerInvariant() is ("convex" or "concave" or "smooth") and var word ? word
        : throw new ArgumentException($"Неизвестная выпуклость '{convexity}'. Допустимо: convex | concave | smooth.");
}
