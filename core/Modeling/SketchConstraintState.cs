namespace Kompas.Mcp.Core.Modeling;

/// <summary>Определённость эскиза по решателю КОМПАС.</summary>
public enum SketchConstraintState { Underdefined, FullyDefined, Overdefined }
