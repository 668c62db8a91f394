namespace Kompas.Mcp.Core.Conversion;

/// <summary>Формат экспорта 3D-модели.</summary>
public enum ModelExportFormat
{
    Ap203,
    Ap214,
    Ap242,
    Stl,
}
