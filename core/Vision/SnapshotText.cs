namespace Kompas.Mcp.Core.Vision;

/// <summary>Текстовая часть ответа model_snapshot.</summary>
public static class SnapshotText
{
    /// <summary>Документ, ракурс, размер и путь сохранённой копии.</summary>
    public static string Describe(ModelSnapshot snap) => throw new NotImplementedException();
}
