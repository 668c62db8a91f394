/*
 * Parses a base-plane word, trimmed and case-insensitive, into BasePlane.
 */
namespace Kompas.Mcp.Core.Modeling;

public static class BasePlanes
{
    public static BasePlane Parse(string? plane) => EnumInput.Parse<BasePlane>(plane, "плоскости", "XOY | XOZ | YOZ");
}
