namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Ориентация компонента при сопряжении: ближайшая, та же или противоположная (180°).</summary>
public enum MateAlignment
{
    Closest,
    Same,
    Opposite,
}
