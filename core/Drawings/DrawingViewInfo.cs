using static Kompas.Mcp.Core.Drawings.DrawingApi;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Паспорт вида: место на листе, масштаб, модель, локальная СК и габарит геометрии.</summary>
public sealed record DrawingViewInfo(int Number, string Name, double X, double Y, double Scale, string Source, string? Axes,
    (double X1, double Y1, double X2, double Y2)? Box)
{
    public string Describe() => $"Вид {Number} «{Name}»: на листе ({F(X)}, {F(Y)}) мм, масштаб {ScaleText(Scale)}, "
        + (Source.Length > 0 ? $"модель {Source}." : "не ассоциативный.")
        + (Axes is null ? "" : $"\nСК вида: {Axes} (точку модели переводит drawing_project_point).")
        + (Box is { } b ? $"\nГабарит геометрии в СК вида: ({F(b.X1)}, {F(b.Y1)})–({F(b.X2)}, {F(b.Y2)}) мм, на листе "
            + $"({F(X + b.X1 * Scale)}, {F(Y + b.Y1 * Scale)})–({F(X + b.X2 * Scale)}, {F(Y + b.Y2 * Scale)})." : "");
}
