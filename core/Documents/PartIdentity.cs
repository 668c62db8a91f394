namespace Kompas.Mcp.Core.Documents;

/// <summary>Наименование и обозначение, прочитанные после записи.</summary>
public sealed record PartIdentity(string Name, string Marking);
