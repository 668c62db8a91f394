using System.Text.RegularExpressions;
using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Modeling;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Query;

/// <summary>Чтение геометрии детали: сквозная нумерация граней, рёбер и вершин по телам; в потоке КОМПАС.</summary>
internal static partial class ModelGeometry
{
    /// <summary>Деталь активного документа или компонента сборки.</summary>
    public static IPart7 Part(IApplication app, int? component)
    {
        IPart7 part = ActiveModel.Part(app);
        if (component is not { } c) return part;
        // a part has no components, so the index is out of range the same way
        IPart7[] parts = Components(app);
        return c >= 0 && c < parts.Length ? parts[c]
            : throw new ArgumentException(parts.Length == 0
                ? "component — только у сборки: в активной модели компонентов нет."
                : $"Компонента [{c}] нет: их {parts.Length} (0…{parts.Length - 1}).");
    }

    /// <summary>Компоненты активной сборки; у детали — пусто.</summary>
    public static IPart7[] Components(IApplication app) => [];

    public static IFace7[] Faces(IPart7 part) => [.. part.ResultBodies.SelectMany(b => b.Faces)];
    public static IEdge7[] Edges(IPart7 part) => [.. part.ResultBodies.SelectMany(b => b.Edges)];
    public static IVertex7[] Vertices(IPart7 part) => [.. part.ResultBodies.SelectMany(b => b.Vertices)];

    /// <summary>Элемент по индексу или понятный отказ.</summary>
    public static T At<T>(T[] items, int index, string what) => index >= 0 && index < items.Length ? items[index]
        : throw new ArgumentException(items.Length == 0 ? $"{what}: в модели их нет." : $"{what} [{index}] нет: индексы 0…{items.Length - 1}.");

    public static string Type(ksSurfaceTypeEnum type) => Word(type.ToString());
    public static string Type(ksCurveTypeEnum type) => Word(type.ToString());

    public static (double X, double Y, double Z) P(double[] a) => (a[0], a[1], a[2]);

    public static BoundingBox Box(IEnumerable<IBody7> bodies)
    {
        var boxes = bodies.Select(b =>
        {
            b.GetGabarit(out double x1, out double y1, out double z1, out double x2, out double y2, out double z2);
            return new BoundingBox { MinX = x1, MinY = y1, MinZ = z1, MaxX = x2, MaxY = y2, MaxZ = z2 };
        }).ToList();
        return boxes.Count == 0 ? new BoundingBox() : new BoundingBox
        {
            MinX = boxes.Min(b => b.MinX), MinY = boxes.Min(b => b.MinY), MinZ = boxes.Min(b => b.MinZ),
            MaxX = boxes.Max(b => b.MaxX), MaxY = boxes.Max(b => b.MaxY), MaxZ = boxes.Max(b => b.MaxZ),
        };
    }

    public static FaceDetail Face(IFace7 face, int index) => new()
    {
        Index = index,
        Type = Type(face.SurfaceType),
        Area = face.Area,
        Radius = face.SurfaceType == ksSurfaceTypeEnum.ksPlane ? null : face.Radius,
        Normal = face.Normal is { } n ? P(n) : null,
        Center = P(face.Centre),
        PointOnFace = P(face.PointOnFace),
        Axis = face.Axis is { } a ? new FaceAxis((a[0], a[1], a[2]), (a[3], a[4], a[5])) : null,
        EdgeCount = face.Edges.Length,
    };

    public static EdgeDetail Edge(IEdge7 edge, int index, IFace7[] faces)
    {
        string? Adjacent(int k) => edge.AdjacentFaces.Length > k && edge.AdjacentFaces[k] is var f
            ? $"[{Array.IndexOf(faces, f)}] {Type(f.SurfaceType)}" : null;
        return new()
        {
            Index = index,
            Type = Type(edge.CurveType),
            Length = edge.Length,
            Start = P(edge.Start),
            End = P(edge.End),
            Convexity = edge.AdjacentFaces.Length < 2 ? null : Convexity(edge.FacesAngle),
            FacesAngle = edge.AdjacentFaces.Length < 2 ? null : edge.FacesAngle,
            AdjacentFace1 = Adjacent(0),
            AdjacentFace2 = Adjacent(1),
            Radius = edge.Centre is null ? null : edge.Radius,
            Center = edge.Centre is { } c ? P(c) : null,
        };
    }

    /// <summary>Выпуклость по углу между гранями по материалу, град: почти 180 — гладкое.</summary>
    public static string Convexity(double facesAngle) => facesAngle switch
    {
        < 179.5 => "convex",
        > 180.5 => "concave",
        _ => "smooth",
    };

    /// <summary>«ksEllipseArc» → «ellipse_arc».</summary>
    private static string Word(string name) => Capital().Replace(name[2..], "_$1").ToLowerInvariant();

    [GeneratedRegex("(?<=[a-z])([A-Z])")]
    private static partial Regex Capital();
}
