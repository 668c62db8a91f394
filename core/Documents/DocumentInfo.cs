namespace Kompas.Mcp.Core.Documents;

/// <summary>
/// Документ, как его прочитал КОМПАС. Флаг null — прочитать не удалось; PartName null — документ не
/// деталь и не сборка; Material null — материал не задан или документ не деталь.
/// </summary>
public sealed record DocumentInfo(
    DocumentType Type,
    string? Name,
    string? PathName,
    bool? Active,
    bool? Changed,
    bool? ReadOnly,
    string? PartName = null,
    string? PartMarking = null,
    string? Material = null,
    double? Density = null);
