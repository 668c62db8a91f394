namespace Kompas.Mcp.Core.Conversion;

/// <summary>Сетки всех открытых деталей и сборок; <c>Warning</c> — что прочитать не удалось в целом.</summary>
public sealed record OpenMeshes(IReadOnlyList<DocumentMesh> Documents, string? Warning = null);
