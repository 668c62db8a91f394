namespace Kompas.Mcp.Core.Drawings;

/// <summary>Лист чертежа после правки формата: номер, формат, размеры, ориентация, число листов.</summary>
public sealed record DrawingSheetInfo(int SheetNumber, PaperFormat Format, double Width, double Height, bool Landscape, int SheetCount);
