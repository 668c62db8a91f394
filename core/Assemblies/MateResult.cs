namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Наложенное сопряжение: индекс (&lt; 0 — неизвестен), действительно ли, что найдено по сторонам.</summary>
public sealed record MateResult(int Index, bool Valid, string Side1, string Side2);
