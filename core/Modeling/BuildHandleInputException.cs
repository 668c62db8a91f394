namespace Kompas.Mcp.Core.Modeling;

/// <summary>Аргумент не является живым хендлом построения («sk_…»/«op_…»).</summary>
public sealed class BuildHandleInputException(string message) : ArgumentException(message);
