/*
 * Works on the active assembly inside the KOMPAS session. It inserts components from files, adds
 * and deletes mates, fixes components, converts points between component and world coordinates,
 * and checks two components for interference. Components and mates are addressed by their index in
 * the top part's Parts and MateConstraints arrays. A mate side is first resolved to a part and an
 * object, either a face or a datum. The side is then checked against the mate type before the
 * constraint is added. Components and Mates supply the assembly sections of the model description.
 */
using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Embodiments;
using Kompas.Mcp.Core.Query;
using Kompas6Constants;
using KompasAPI7;
using static Kompas.Mcp.Core.Query.ModelGeometry;
using static Kompas6Constants.ksObj3dTypeEnum;
using static System.FormattableString;

namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Активная сборка: компоненты, сопряжения, фиксация, перевод координат, проверка пересечений.</summary>
public sealed class AssemblyService(KompasSession session)
{
    // in MateDatum order; 4 is o3d_pointCS (the origin), not named in the stubs' enum
    private static readonly ksObj3dTypeEnum[] Datums = [o3d_planeXOY, o3d_planeXOZ, o3d_planeYOZ, o3d_axisOX, o3d_axisOY, o3d_axisOZ, (ksObj3dTypeEnum)4];

    public Task<AddedComponent> AddComponentAsync(string filePath, double x, double y, double z,
        double rx, double ry, double rz, string? embodiment) => session.RunAsync(app =>
    {
        IPart7 top = Assembly(app);
        // File.Exists is checked first, so a missing path and a file that AddFromFile cannot load
        // (null) both throw the same ArgumentException.
        IPart7 part = (File.Exists(filePath) ? top.AddFromFile(Path.GetFullPath(filePath)) : null)
            ?? throw new ArgumentException($"Файл «{filePath}» не найден или не читается как модель.");
        // An unknown embodiment is only detected after insertion, so the new component is deleted
        // before the exception is rethrown, and the assembly is left without it.
        try
        {
            if (embodiment is not null)
                ((IEmbodimentsManager)part).SetCurrentEmbodiment(EmbodimentTarget.Resolve(EmbodimentService.List(part), embodiment).Index);
        }
        catch (ArgumentException)
        {
            part.Delete();
            throw;
        }
        part.Placement = Placement.Of(x, y, z, rx, ry, rz);
        top.RebuildModel();
        // The index is the last position in Parts after the rebuild.
        return new AddedComponent(top.Parts.Length - 1, part.Name, EmbodimentService.Marking(part));
    });

    public Task<MateResult> AddMateAsync(MateType type, MateSide side1, MateSide side2, double value, MateAlignment alignment)
    {
        // These checks need no KOMPAS call and run before the session. An angle must lie strictly
        // between 0 and 180, so 0 and 180 themselves throw. At least one side must belong to a
        // component.
        if (type == MateType.Angle && value is <= 0 or >= 180)
            throw new ArgumentException($"Угол angle — строго между 0 и 180°, а не {value}°.");
        if (side1 is { Datum: not null, Component: null } && side2 is { Datum: not null, Component: null })
            throw new ArgumentException("Обе стороны — объекты самой сборки: нужна сторона компонента.");
        return session.RunAsync(app =>
        {
            IPart7 top = Assembly(app);
            var (p1, o1) = Side(app, side1, "1");
            var (p2, o2) = Side(app, side2, "2");
            // Face and point sides always carry a part, so only two datum sides can both be null
            // here, and that case was refused above.
            if (p1 is not null && p1 == p2)
                throw new ArgumentException($"Обе стороны на одном компоненте [{Array.IndexOf(top.Parts, p1)}].");
            // Shape codes decide whether a mate type fits. Faces map to 0 for a plane, 2 for a
            // sphere and 1 otherwise. Datums map to their index divided by three, so the three
            // planes give 0, the axes 1 and the origin 2. Concentric needs 1 on both sides, and
            // tangency needs a non-planar face on at least one side. Parallel, perpendicular and
            // angle refuse a 2 on either side. An empty string lets the mate through.
            string d1 = Describe(top, p1, o1), d2 = Describe(top, p2, o2), wrong = type switch
            {
                MateType.Concentric when Shape(o1) != 1 || Shape(o2) != 1 => "concentric нужны оси или грани вращения с обеих сторон",
                MateType.Tangency when !(o1 is IFace7 && Shape(o1) > 0 || o2 is IFace7 && Shape(o2) > 0) => "tangency нужна криволинейная грань",
                MateType.Parallel or MateType.Perpendicular or MateType.Angle when Shape(o1) == 2 || Shape(o2) == 2 => $"{Words.Word(type)} нужны плоскости или оси, не точка",
                _ => "",
            };
            if (wrong.Length > 0)
                throw new ArgumentException($"{wrong}: сторона 1 — {d1}, сторона 2 — {d2}.");
            // MateType and MateAlignment are cast straight to KOMPAS values, so their order must
            // match those values. The new mate's index is taken as the last position in
            // MateConstraints.
            var mate = top.AddMateConstraint((ksMateConstraintTypeEnum)type, p1, o1, p2, o2, value, (int)alignment);
            return new MateResult(top.MateConstraints.Length - 1, mate.Valid, d1, d2);
        });
    }

    public Task<(double X, double Y, double Z)> TransformPointAsync(int componentIndex, double x, double y, double z, bool toWorld) =>
        session.RunAsync(app => Placement.Transform(Part(app, componentIndex).Placement, x, y, z, toWorld));

    public Task<AssemblyObjectRef> SetComponentFixedAsync(int componentIndex, bool fixedState) => session.RunAsync(app =>
    {
        IPart7 part = Part(app, componentIndex);
        part.Fixed = fixedState;
        return new AssemblyObjectRef(componentIndex, part.Name, ActiveModel.Part(app).RebuildModel());
    });

    public Task<AssemblyObjectRef> DeleteComponentAsync(int index) => session.RunAsync(app =>
    {
        IPart7 part = Part(app, index), top = ActiveModel.Part(app);
        // Mates are counted before and after the deletion, and the difference is the number
        // removed with the component: 5 before and 3 after reports 2.
        int mates = top.MateConstraints.Length;
        part.Delete();
        return new AssemblyObjectRef(index, part.Name, top.RebuildModel(), mates - top.MateConstraints.Length);
    });

    public Task<AssemblyObjectRef> DeleteMateAsync(int index) => session.RunAsync(app =>
    {
        IPart7 top = ActiveModel.Part(app);
        var mate = At(top.MateConstraints, index, "Сопряжения");
        mate.Delete();
        return new AssemblyObjectRef(index, Word(mate.ConstraintType), top.RebuildModel());
    });

    public Task<InterferenceResult> CheckInterferenceAsync(int componentIndex1, int componentIndex2, double? gap) => session.RunAsync(app =>
    {
        // A component cannot be checked against itself.
        if (componentIndex1 == componentIndex2)
            throw new ArgumentException($"Компонент [{componentIndex1}] указан дважды: нужны два разных.");
        IKompasDocument3D doc = ActiveModel.Document(app);
        IPart7 a = Part(app, componentIndex1), b = Part(app, componentIndex2);
        // Every placed body of one component is paired with every placed body of the other, so 2
        // and 3 bodies give 6 pairs. Intersection volumes are summed over all pairs, and the pair
        // with the smallest measured distance is kept. With no pairs, MinBy yields null.
        var pairs = a.PlacedBodies.SelectMany(x => b.PlacedBodies.Select(y => (x, y))).ToList();
        double volume = pairs.Sum(p => p.x.IntersectionVolume(p.y));
        var near = pairs.Select(p => doc.Measure(p.x, p.y)).MinBy(m => m.Distance);
        // The verdicts are exclusive and tested in order. A shared volume above 1e-6 means
        // interpenetration; otherwise a distance below 1e-6 means touching. Clearance data is
        // filled only when neither holds and the distance is below gap. A null gap makes that
        // comparison false, so no clearance is reported.
        bool into = volume > 1e-6, touches = !into && near?.Distance < 1e-6, clear = !into && !touches && near?.Distance < gap;
        string verdict = into ? Invariant($"взаимопроникновение, общий объём {volume:0.###} мм³") : touches ? "касание — общего объёма нет"
            : near is null ? "тел нет" : Invariant($"пересечений нет, расстояние {near.Distance:0.###} мм");
        // The body counts come from ResultBodies, while volumes and distances came from
        // PlacedBodies.
        return new InterferenceResult(componentIndex1, a.Name, componentIndex2, b.Name, verdict, into, touches, a.ResultBodies.Length,
            b.ResultBodies.Length, clear ? near!.Distance : null, clear ? P(near!.Point1) : null, clear ? P(near!.Point2) : null,
            "тела компонентов на местах в сборке");
    });

    /// <summary>Раздел describe_model.</summary>
    internal static ModelDescription.ComponentEntry[] Components(IPart7 top) => [.. top.Parts.Select((p, i) =>
    {
        // The first three placement entries are the origin, and the angles are recovered from the
        // axis columns.
        var (rx, ry, rz) = Placement.Angles(p.Placement);
        return new ModelDescription.ComponentEntry(i, p.Fixed ? p.Name + " (зафиксирован)" : p.Name, (p.Placement[0], p.Placement[1], p.Placement[2]), rx, ry, rz);
    })];

    internal static ModelDescription.MateEntry[] Mates(IPart7 top) => [.. top.MateConstraints.Select((m, i) => new ModelDescription.MateEntry(i, Word(m.ConstraintType),
        $"{Describe(top, m.Part1, m.BaseObject1)} ↔ {Describe(top, m.Part2, m.BaseObject2)}{(m.Valid ? "" : " — недействительно")}"))];

    /// <summary>
    /// Only an assembly document is accepted; any other active document type throws
    /// InvalidOperationException.
    /// </summary>
    private static IPart7 Assembly(IApplication app) => ActiveModel.Document(app) is { DocumentType: DocumentTypeEnum.ksDocumentAssembly } doc ? doc.TopPart
        : throw new InvalidOperationException("Активный документ — не сборка.");

    /// <summary>
    /// Resolves a side in the order datum, face, point. A datum without a component gives the
    /// assembly's own datum with a null part. A face index is looked up on the component. Otherwise
    /// Point must be set.
    /// </summary>
    private static (IPart7? Part, object Object) Side(IApplication app, MateSide side, string n)
    {
        if (side.Datum is { } d)
            return (side.Component is { } c ? Part(app, c) : null, Datums[(int)d]);
        if (side.Face is { } f)
            return (Part(app, side.Component), At(Faces(Part(app, side.Component)), f, $"Грани компонента [{side.Component}] (сторона {n})"));
        // For a point, every face of every component is measured against it. The placed faces are
        // zipped by position with the component's own faces, so the answer names the component's
        // face. An assembly with no faces gives infinite distance and throws.
        var (x, y, z) = side.Point!.Value;
        IKompasDocument3D doc = ActiveModel.Document(app);
        // measured on the placed faces, answered with the component's own (the mate keeps its index)
        var near = doc.TopPart.Parts.SelectMany(p => p.PlacedBodies.SelectMany(b => b.Faces)
            .Zip(Faces(p), (w, face) => (p, face, doc.Measure(w, new[] { x, y, z }).Distance))).DefaultIfEmpty((null!, null!, Distance: double.PositiveInfinity)).MinBy(h => h.Distance);
        // The point must lie within 0.01 mm of a face. A point 0.02 mm away throws, and the
        // message reports that distance.
        return near.p is not null && near.Distance <= 0.01 ? (near.p, near.face) : throw new ArgumentException(Invariant(
            $"Точка {n} ({x}, {y}, {z}) не на грани компонента (ближайшая в {near.Distance:F3} мм): передайте faceIndex{n} + componentIndex{n}."));
    }

    // 0 plane, 1 axis or surface of revolution, 2 point or sphere
    private static int Shape(object o) => o is IFace7 f ? f.SurfaceType switch { ksSurfaceTypeEnum.ksPlane => 0, ksSurfaceTypeEnum.ksSphere => 2, _ => 1 }
        : Array.IndexOf(Datums, o) / 3;

    /// <summary>
    /// Faces are named by their index in the component's face list and datums by their MateDatum
    /// word, found through the position in Datums. Any other object is reported as a face that no
    /// longer exists.
    /// </summary>
    private static string Describe(IPart7 top, IPart7? part, object o)
    {
        string owner = part is null ? "сборки" : $"компонента [{Array.IndexOf(top.Parts, part)}] «{part.Name}»";
        return o switch
        {
            IFace7 face => $"грань [{Array.IndexOf(Faces(part!), face)}] ({Kind(face.SurfaceType)}) {owner}",
            ksObj3dTypeEnum t => $"{Words.Word((MateDatum)Array.IndexOf(Datums, t))} {owner}",
            _ => $"грань [{o}] {owner} — её больше нет",
        };
    }

    private static string Word(ksMateConstraintTypeEnum type) => Words.Word((MateType)type);
}
