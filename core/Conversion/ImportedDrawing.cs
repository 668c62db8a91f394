namespace Kompas.Mcp.Core.Conversion;

/// <summary>Итог импорта чертежа: куда сохранён, из какого формата, остался ли открытым и что в нём.</summary>
public sealed record ImportedDrawing(string SavedPath, DrawingExchangeFormat Format, bool Opened, DrawingContent Content);
