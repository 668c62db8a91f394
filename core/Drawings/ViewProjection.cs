namespace Kompas.Mcp.Core.Drawings;

/// <summary>Сторона модели, которую показывает вид.</summary>
public enum ViewProjection { Front, Back, Top, Bottom, Left, Right, Iso }
