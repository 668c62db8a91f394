using Kompas.Mcp.Core.Documents;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>
/// Сетка одного открытого документа для превью. <c>Error</c> — почему сетки нет (тогда <c>Groups</c> — null).
/// </summary>
public sealed record DocumentMesh(
    int Index,
    string Name,
    DocumentType Type,
    bool Active,
    int Triangles,
    IReadOnlyList<MeshGroup>? Groups,
    string? Error = null);
