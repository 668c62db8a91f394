namespace Kompas.Mcp.Core.Query;

/// <summary>Ось грани вращения: точка и единичное направление.</summary>
public sealed record FaceAxis((double X, double Y, double Z) Point, (double X, double Y, double Z) Direction);
