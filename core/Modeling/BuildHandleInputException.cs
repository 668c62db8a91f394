namespace Kompas.Mcp.Core.Modeling;

/// <summary>Аргумент — не живой хендл построения.</summary>
public sealed class BuildHandleInputException(string message) : ArgumentException(message);
