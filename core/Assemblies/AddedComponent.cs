namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Вставленный компонент; Marking "" или null — нет.</summary>
public sealed record AddedComponent(int Index, string Name, string? Marking);
