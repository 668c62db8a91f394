namespace Kompas.Mcp.Core.Drawings;

/// <summary>Вид обработки в знаке шероховатости: со снятием слоя, без снятия, не указан.</summary>
public enum RoughSignType { Delete, Without, None }
