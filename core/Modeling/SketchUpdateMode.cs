namespace Kompas.Mcp.Core.Modeling;

/// <summary>Как sketch_update меняет геометрию эскиза.</summary>
public enum SketchUpdateMode { Replace, Append }
