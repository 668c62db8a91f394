namespace Kompas.Mcp.Core.Conversion;

/// <summary>Сетка одного цвета (0–255, непрозрачность 0–1): позиции и нормали по 3 числа на вершину, индексы по 3 на треугольник.</summary>
public sealed record MeshGroup(byte R, byte G, byte B, float Opacity, float[] Positions, float[] Normals, uint[] Indices);
