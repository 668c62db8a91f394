namespace Kompas.Mcp.Core.Modeling;

/// <summary>Переименованный узел дерева: прежнее и новое имя.</summary>
public sealed record FeatureRenameResult(string OldName, string NewName);
