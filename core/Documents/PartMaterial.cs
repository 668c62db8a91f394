namespace Kompas.Mcp.Core.Documents;

/// <summary>Материал детали и его плотность, г/см³, прочитанные после записи.</summary>
public sealed record PartMaterial(string Name, double Density);
