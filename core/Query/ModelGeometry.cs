/*
 * Reaches the geometry of the active model or one of its components and converts faces and edges
 * into detail records. Faces, edges and vertices of all result bodies are concatenated in body
 * order, so one index spans the whole part. Lookups by index use At for a bounds-checked error.
 */
using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Modeling;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Query;

/// <summary>Геометрия детали; индексы идут сквозь тела.</summary>
internal static class ModelGeometry
{
    public static IPart7 Part(IApplication app, int? component)
    {
        // Without a component the active part is used. Otherwise the index selects from the top
        // part's Parts.
        if (component is not { } c) return ActiveModel.Part(app);
        IPart7[] parts = Components(app);
        return c >= 0 && c < parts.Length ? parts[c] : throw new ArgumentException(parts.Length == 0
            ? "component — только у сборки: в активной модели компонентов нет."
            : $"Компонента [{c}] нет: их {parts.Length} (0…{parts.Length - 1}).");
    }

    public static IPart7[] Components(IApplication app) => ActiveModel.Part(app).Parts;

    /// <summary>
    /// Example: if body 0 has 6 faces, face 0 of body 1 has index 6.
    /// </summary>
    public static IFace7[] Faces(IPart7 part) => [.. part.ResultBodies.SelectMany(b => b.Faces)];
    public static IEdge7[] Edges(IPart7 part) => [.. part.ResultBodies.SelectMany(b => b.Edges)];
    public static IVertex7[] Vertices(IPart7 part) => [.. part.ResultBodies.SelectMany(b => b.Vertices)];

    public static T At<T>(T[] items, int index, string what) => index >= 0 && index < items.Length ? items[index]
        : throw new ArgumentException(items.Length == 0 ? $"{what}: в модели их нет." : $"{what} [{index}] нет: индексы 0…{items.Length - 1}.");

    /// <summary>
    /// Drops the two-character prefix of the enum name, puts an underscore before each later
    /// capital, then lowercases. So ksPlane gives «plane», and a name like «ksFooBar» gives
    /// «foo_bar».
    /// </summary>
    public static string Kind(Enum type) => string.Concat(type.ToString()[2..].Select((c, i) => i > 0 && char.IsUpper(c) ? "_" + c : c + "")).ToLowerInvariant();

    public static (double X, double Y, double Z) P(double[] a) => (a[0], a[1], a[2]);

    /// <summary>
    /// Unites the body gabarits by per-axis minima and maxima. With no bodies it returns a
    /// default-constructed BoundingBox.
    /// </summary>
    public static BoundingBox Box(IEnumerable<IBody7> bodies) => bodies.Select(b =>
    {
        b.GetGabarit(out double x1, out double y1, out double z1, out double x2, out double y2, out double z2);
        return new BoundingBox { MinX = x1, MinY = y1, MinZ = z1, MaxX = x2, MaxY = y2, MaxZ = z2 };
    }).DefaultIfEmpty(new()).Aggregate((a, b) => new()
    {
        MinX = Math.Min(a.MinX, b.MinX), MinY = Math.Min(a.MinY, b.MinY), MinZ = Math.Min(a.MinZ, b.MinZ),
        MaxX = Math.Max(a.MaxX, b.MaxX), MaxY = Math.Max(a.MaxY, b.MaxY), MaxZ = Math.Max(a.MaxZ, b.MaxZ),
    });

    /// <summary>
    /// Radius stays null for planes. Axis is built from a six-number array split into elements 0–2
    /// and 3–5.
    /// </summary>
    public static FaceDetail Face(IFace7 face, int index) => new()
    {
        Index = index, Type = Kind(face.SurfaceType), Area = face.Area,
        Radius = face.SurfaceType == ksSurfaceTypeEnum.ksPlane ? null : face.Radius,
        Normal = face.Normal is { } n ? P(n) : null, Center = P(face.Centre), PointOnFace = P(face.PointOnFace),
        Axis = face.Axis is { } a ? new(P(a), P(a[3..])) : null, EdgeCount = face.Edges.Length,
    };

    public static EdgeDetail Edge(IEdge7 edge, int index, IFace7[] faces)
    {
        IFace7[] f = edge.AdjacentFaces;
        // Labels an adjacent face as «[index] kind» by its position in the full face list, which
        // is −1 when the face is absent. A missing k-th face gives null.
        string? Adjacent(int k) => f.Length > k ? $"[{Array.IndexOf(faces, f[k])}] {Kind(f[k].SurfaceType)}" : null;
        // The angle exists only with two or more adjacent faces. With the 0.5° band below, 90
        // reads as convex, 270 as concave and 180.3 as smooth.
        double? angle = f.Length > 1 ? edge.FacesAngle : null;
        return new()
        {
            Index = index, Type = Kind(edge.CurveType), Length = edge.Length, Start = P(edge.Start), End = P(edge.End),
            // the angle through the material: about 180 is smooth
            Convexity = angle switch { null => null, < 179.5 => "convex", > 180.5 => "concave", _ => "smooth" },
            FacesAngle = angle, AdjacentFace1 = Adjacent(0), AdjacentFace2 = Adjacent(1),
            Radius = edge.Centre is null ? null : edge.Radius, Center = edge.Centre is { } c ? P(c) : null,
        };
    }
}
