namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Сторона сопряжения — одно из: грань компонента, мировая точка на грани, датум компонента (Component null — сборки).</summary>
public sealed record MateSide(int? Component, int? Face, (double X, double Y, double Z)? Point, MateDatum? Datum)
{
    public static MateSide OnFace(int component, int face) => new(component, face, null, null);
    public static MateSide AtPoint(double x, double y, double z) => new(null, null, (x, y, z), null);
    public static MateSide OnDatum(MateDatum datum, int? component) => new(component, null, null, datum);
}
