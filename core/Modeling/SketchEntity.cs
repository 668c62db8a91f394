namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разобранный примитив эскиза: числа уже вычислены, мм и градусы.</summary>
public sealed record SketchEntity(string Type)
{
    public IReadOnlyList<(double X, double Y)> Points { get; init; } = [];
    public double Radius { get; init; }
    public double StartAngle { get; init; }
    public double EndAngle { get; init; }
    public bool Closed { get; init; }
    public string? Text { get; init; }
    public double Height { get; init; }
    public string? FontName { get; init; }
    public double WidthFactor { get; init; } = 1;
    public bool Bold { get; init; }
    public bool Italic { get; init; }
    public double Angle { get; init; }

    /// <summary>
    /// Точки по номерам, на которые ссылаются размеры: у отрезка и оси — начало и конец, у ломаной — вершины,
    /// у прямоугольника — углы, у дуги — центр, начало, конец, у прочих — единственная точка.
    /// </summary>
    internal IReadOnlyList<(double X, double Y)> Anchors() => Type switch
    {
        "rectangle" => Corners(),
        "arc" => [Points[0], At(StartAngle), At(EndAngle)],
        _ => Points,
    };

    /// <summary>Контурные рёбра: отрезки (Arc = null) и дуги против часовой от A к B; окружность — одна дуга 0…360°.</summary>
    internal IEnumerable<SketchEdge> Edges()
    {
        switch (Type)
        {
            case "line":
                yield return new(Points[0], Points[1]);
                break;
            case "polyline" or "rectangle":
                var p = Type == "rectangle" ? Corners() : Points;
                bool closed = Type == "rectangle" || Closed;
                for (int i = 0; i + 1 < p.Count + (closed ? 1 : 0); i++)
                    yield return new(p[i], p[(i + 1) % p.Count]);
                break;
            case "circle":
                yield return new(At(0), At(0), (Points[0], Radius, 0, 360));
                break;
            case "arc":
                yield return new(At(StartAngle), At(EndAngle), (Points[0], Radius, StartAngle, EndAngle));
                break;
        }
    }

    private (double X, double Y) At(double degrees) =>
        (Points[0].X + Radius * Math.Cos(degrees * Math.PI / 180), Points[0].Y + Radius * Math.Sin(degrees * Math.PI / 180));

    private (double X, double Y)[] Corners() =>
        [Points[0], (Points[1].X, Points[0].Y), Points[1], (Points[0].X, Points[1].Y)];
}

/// <summary>Ребро контура: отрезок A–B или дуга против часовой стрелки (центр, радиус, углы в градусах).</summary>
internal readonly record struct SketchEdge(
    (double X, double Y) A, (double X, double Y) B,
    ((double X, double Y) Center, double Radius, double Start, double End)? Arc = null)
{
    /// <summary>Угол дуги против часовой, градусы (0…360].</summary>
    public double Sweep => Arc is { } a ? ((a.End - a.Start) % 360 + 360) % 360 is var d && d < 1e-9 ? 360 : d : 0;

    public double Length => Arc is { } a
        ? a.Radius * Sweep * Math.PI / 180
        : Math.Sqrt((B.X - A.X) * (B.X - A.X) + (B.Y - A.Y) * (B.Y - A.Y));

    /// <summary>Ломаная вдоль ребра с хордой не длиннее <paramref name="step"/>.</summary>
    public IEnumerable<(double X, double Y)> Polyline(double step)
    {
        if (Arc is not { } a)
        {
            yield return A;
            yield return B;
            yield break;
        }
        int n = Math.Clamp((int)Math.Ceiling(Length / Math.Max(step, 1e-9)), 8, 4096);
        for (int i = 0; i <= n; i++)
        {
            double t = (a.Start + Sweep * i / n) * Math.PI / 180;
            yield return (a.Center.X + a.Radius * Math.Cos(t), a.Center.Y + a.Radius * Math.Sin(t));
        }
    }
}
