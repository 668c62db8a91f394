/*
 * Import formats in row order of the ModelImportFormats table, which casts row indexes directly to
 * these values.
 */
namespace Kompas.Mcp.Core.Conversion;

/// <summary>Формат импортируемой 3D-модели.</summary>
public enum ModelImportFormat
{
    Step,
    Iges,
    Sat,
    Xt,
    Stl,
    C3d,
    Jt,
    Obj,
    Nx,
    Creo,
    Sw,
    Inventor,
    Catia,
    SolidEdge,
    ThreeDXml,
}
