namespace Kompas.Mcp.Core.Documents;

/// <summary>Материал и плотность (г/см³), прочитанные после записи.</summary>
public sealed record PartMaterial(string Name, double Density);
