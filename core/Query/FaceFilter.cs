namespace Kompas.Mcp.Core.Query;

/// <summary>Отбор граней; окно — по центру грани, мм.</summary>
public sealed class FaceFilter
{
    public string? Type { get; init; }
    public double? MinArea { get; init; }
    /// <summary>Единичная нормаль (<see cref="FaceNormals.Parse"/>).</summary>
    public (double X, double Y, double Z)? Normal { get; init; }
    /// <summary>Допуск нормали, град.</summary>
    public double NormalTolerance { get; init; } = 15;
    public double? MinX { get; init; }
    public double? MaxX { get; init; }
    public double? MinY { get; init; }
    public double? MaxY { get; init; }
    public double? MinZ { get; init; }
    public double? MaxZ { get; init; }

    /// <summary>Нет ни одного критерия (допуск нормали без нормали не в счёт).</summary>
    public bool IsEmpty => Type is null && MinArea is null && Normal is null
        && MinX is null && MaxX is null && MinY is null && MaxY is null && MinZ is null && MaxZ is null;

    /// <summary>Отказ на тип, которого у граней не бывает.</summary>
    public void Validate()
    {
        string[] types = ["plane", "cylinder", "cone", "sphere", "torus", "nurbs"];
        if (Type is { } t && !types.Contains(t.Trim().ToLowerInvariant()))
        {
            throw new ArgumentException($"Неизвестный тип грани '{t}'. Допустимо: {string.Join(" | ", types)}.");
        }
    }

    /// <summary>Грань проходит все заданные критерии; у грани без нормали критерий нормали не выполняется.</summary>
    public bool Matches(FaceInfo face)
    {
        if (Type is { } t && !face.Type.Equals(t.Trim(), StringComparison.OrdinalIgnoreCase)) return false;
        if (face.Area < MinArea) return false;
        if (Normal is { } n && (face.Normal is not { } f
            || Math.Acos(Math.Clamp(n.X * f.X + n.Y * f.Y + n.Z * f.Z, -1, 1)) * 180 / Math.PI > NormalTolerance)) return false;
        return face.Center is not { } c || !(c.X < MinX || c.X > MaxX || c.Y < MinY || c.Y > MaxY || c.Z < MinZ || c.Z > MaxZ);
    }
}
