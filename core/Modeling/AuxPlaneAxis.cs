namespace Kompas.Mcp.Core.Modeling;

/// <summary>Ось поворота наклонной плоскости: X | Y | Z или ребро edge:N.</summary>
public sealed record AuxPlaneAxis(char? Coordinate, int? Edge)
{
    public override string ToString() => Coordinate is { } c ? $"оси {c}" : $"ребра {Edge}";
}
