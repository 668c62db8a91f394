namespace Kompas.Mcp.Core.Query;

/// <summary>Компонент сборки и его индекс.</summary>
public sealed record ComponentInfo(int Index, string Name);
