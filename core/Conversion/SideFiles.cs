namespace Kompas.Mcp.Core.Conversion;

/// <summary>Файлы, которые конвертер записал рядом с исходником (полные пути).</summary>
public sealed record SideFiles(IReadOnlyList<string> Files)
{
    private const int Shown = 10;

    /// <summary>Строка для ответа; пусто, если файлов нет.</summary>
    public string Describe() => Files.Count == 0
        ? ""
        : $"Конвертер записал рядом с исходником файлов: {Files.Count} — "
          + string.Join(", ", Files.Take(Shown).Select(Path.GetFileName))
          + (Files.Count > Shown ? $" и ещё {Files.Count - Shown}" : "") + ".";
}
