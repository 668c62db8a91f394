namespace Kompas.Mcp.Core.Modeling;

/// <summary>Сохранённый фрагмент: путь, число примитивов, габарит, мм.</summary>
public sealed record FragmentResult(string SavedPath, int Count, double MinX, double MinY, double MaxX, double MaxY)
{
    public string DescribeGabarit() => SketchDrawing.Box(MinX, MinY, MaxX, MaxY);
}
