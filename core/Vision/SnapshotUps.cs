namespace Kompas.Mcp.Core.Vision;

/// <summary>Слова оси «вверх» снимка: X | Y | Z | -X | -Y | -Z.</summary>
public static class SnapshotUps
{
    private static readonly string[] Words = ["X", "Y", "Z", "-X", "-Y", "-Z"];

    /// <summary>Ось по слову; пусто — null (по умолчанию Y).</summary>
    public static SnapshotUp? Parse(string? up) => string.IsNullOrWhiteSpace(up) ? null
        : Array.IndexOf(Words, up.Trim().ToUpperInvariant().TrimStart('+')) is var k and >= 0 ? (SnapshotUp)k
        : throw new ArgumentException($"Неизвестная ось up '{up}'. Допустимо: {string.Join(" | ", Words)}.");

    public static string Word(SnapshotUp up) => Words[(int)up];
}
