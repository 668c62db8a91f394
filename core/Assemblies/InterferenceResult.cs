namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Проверка пары компонентов: вердикт, число тел, зазор меньше заданного с его точками, чем проверено.</summary>
public sealed record InterferenceResult(int Component1, string Name1, int Component2, string Name2, string Verdict,
    bool Interpenetrates, bool Touches, int Bodies1, int Bodies2, double? Clearance,
    (double X, double Y, double Z)? ClearancePoint1, (double X, double Y, double Z)? ClearancePoint2, string Source)
{
    public int BodyPairs => Bodies1 * Bodies2;
}
