namespace Kompas.Mcp.Core.Documents;

/// <summary>Наименование и обозначение детали (сборки), прочитанные после записи; пустое обозначение — "".</summary>
public sealed record PartIdentity(string Name, string Marking);
