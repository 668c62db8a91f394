/*
 * Face filter built on GeometryFilter. It adds a minimum area and a normal direction within
 * NormalTolerance degrees, default 15.
 */
namespace Kompas.Mcp.Core.Query;

/// <summary>Отбор граней; окно — по центру, допуск нормали — град.</summary>
public sealed class FaceFilter() : GeometryFilter("грани", ["plane", "cylinder", "cone", "sphere", "torus", "nurbs"])
{
    public double? MinArea { get; init; }
    public (double X, double Y, double Z)? Normal { get; init; }
    public double NormalTolerance { get; init; } = 15;

    public override bool IsEmpty => base.IsEmpty && MinArea is null && Normal is null;

    /// <summary>
    /// A null MinArea passes since the comparison is false. The normal test takes the angle from
    /// the dot product, so (0,0,1) and (0,0.2588,0.9659) are 15° apart and pass. A face without a
    /// normal fails when Normal is set.
    /// </summary>
    public bool Matches(FaceInfo face) => Fits(face.Type, face.Center) && !(face.Area < MinArea) && (Normal is not { } n
        || face.Normal is { } f && Math.Acos(Math.Clamp(n.X * f.X + n.Y * f.Y + n.Z * f.Z, -1, 1)) * 180 / Math.PI <= NormalTolerance);
}
