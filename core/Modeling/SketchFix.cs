namespace Kompas.Mcp.Core.Modeling;

/// <summary>Примитив, который фиксируется, чтобы группа без привязки не уплыла при наложении размеров.</summary>
public sealed record SketchFix(int Entity);
