namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор имени базовой плоскости.</summary>
public static class BasePlanes
{
    public static BasePlane Parse(string? plane) => plane?.Trim().ToUpperInvariant() switch
    {
        "XOY" => BasePlane.XOY,
        "XOZ" => BasePlane.XOZ,
        "YOZ" => BasePlane.YOZ,
        _ => throw new ArgumentException($"Неизвестная плоскость '{plane}'. Допустимо: XOY | XOZ | YOZ."),
    };
}
