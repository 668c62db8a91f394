namespace Kompas.Mcp.Core.Assemblies;

/// <summary>
/// Наложенное сопряжение: индекс (отрицательный — неизвестен), признак решённости и что найдено по
/// каждой стороне.
/// </summary>
public sealed record MateResult(int Index, bool Valid, string Side1, string Side2);
