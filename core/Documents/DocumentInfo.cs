namespace Kompas.Mcp.Core.Documents;

/// <summary>Документ, как его прочитал КОМПАС; PartName null — не 3D, Material null — не деталь.</summary>
public sealed record DocumentInfo(DocumentType Type, string? Name, string? PathName, bool? Active, bool? Changed, bool? ReadOnly,
    string? PartName = null, string? PartMarking = null, string? Material = null, double? Density = null);
