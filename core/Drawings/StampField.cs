namespace Kompas.Mcp.Core.Drawings;

/// <summary>Графа основной надписи; значение — номер графы.</summary>
public enum StampField
{
    Name = 1, Designation = 2, Material = 3, Mass = 5, Scale = 6, SheetNumber = 7, SheetsTotal = 8, Company = 9,
    Letter = 40, Developer = 110, Checker = 111, Inspector = 114, Approver = 115,
}
