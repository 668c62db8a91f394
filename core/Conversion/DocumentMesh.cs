using Kompas.Mcp.Core.Documents;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>Сетка открытого документа для превью; Error — почему её нет (тогда Groups — null).</summary>
public sealed record DocumentMesh(int Index, string Name, DocumentType Type, bool Active, int Triangles, IReadOnlyList<MeshGroup>? Groups, string? Error = null);
