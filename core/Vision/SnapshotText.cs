namespace Kompas.Mcp.Core.Vision;

/// <summary>Текстовая часть ответа model_snapshot.</summary>
public static class SnapshotText
{
    /// <summary>Документ, ракурс, размер и путь сохранённой копии.</summary>
    public static string Describe(ModelSnapshot snap) =>
        $"Снимок «{snap.DocumentRef}»: ракурс {snap.View.ToString().ToLowerInvariant()}"
        + (snap.Up is { } up ? ", вверх " + SnapshotUps.Word(up) : "")
        + $", {snap.Width}×{snap.Height} пикс."
        + (snap.SavedPath is null ? "" : $"\nКопия: {snap.SavedPath}");
}
