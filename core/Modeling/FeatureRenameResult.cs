namespace Kompas.Mcp.Core.Modeling;

/// <summary>Прежнее и новое имя узла.</summary>
public sealed record FeatureRenameResult(string OldName, string NewName);
