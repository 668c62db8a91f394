namespace Kompas.Mcp.Core.Vision;

/// <summary>Ось модели, направленная вверх кадра.</summary>
public enum SnapshotUp { X, Y, Z, MinusX, MinusY, MinusZ }
