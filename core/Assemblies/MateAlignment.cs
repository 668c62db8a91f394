namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Ориентация компонента при сопряжении; Opposite — развёрнут на 180°.</summary>
public enum MateAlignment { Closest, Same, Opposite }
