using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Query;

/// <summary>Сечение: плоскость, мировая координата по нормали, мм, тело (null — все).</summary>
public sealed record SectionRequest(BasePlane Plane, double Offset, int? BodyIndex)
{
    public static SectionRequest Parse(string plane, double offset, int? bodyIndex) => double.IsFinite(offset)
        ? new(BasePlanes.Parse(plane), offset, bodyIndex) : throw new ArgumentException("offset должен быть конечным числом, мм.");
}
