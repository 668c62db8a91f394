using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Сохранённый фрагмент: путь, число примитивов, габарит, мм.</summary>
public sealed record FragmentResult(string SavedPath, int Count, double MinX, double MinY, double MaxX, double MaxY)
{
    public string DescribeGabarit() => string.Create(CultureInfo.InvariantCulture,
        $"{MaxX - MinX:0.###}×{MaxY - MinY:0.###} мм, X [{MinX:0.###}; {MaxX:0.###}], Y [{MinY:0.###}; {MaxY:0.###}]");
}
