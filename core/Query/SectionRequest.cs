using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Query;

/// <summary>Сечение: базовая плоскость, мировая координата по её нормали, мм, и тело (null — все твёрдые).</summary>
public sealed record SectionRequest(BasePlane Plane, double Offset, int? BodyIndex)
{
    /// <summary>Проверяет плоскость и смещение до подключения.</summary>
    public static SectionRequest Parse(string plane, double offset, int? bodyIndex)
        => double.IsFinite(offset)
            ? new SectionRequest(BasePlanes.Parse(plane), offset, bodyIndex)
            : throw new ArgumentException("offset должен быть конечным числом, мм.");
}
