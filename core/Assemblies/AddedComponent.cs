namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Вставленный компонент: индекс в сборке, имя, обозначение ("" или null — нет).</summary>
public sealed record AddedComponent(int Index, string Name, string? Marking);
