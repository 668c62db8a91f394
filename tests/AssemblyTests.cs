/*
 * Exercises the assembly tools end to end. Two part files, a plate and a pin, are built and saved,
 * then inserted as four components into a new assembly. The tests check the reply texts for
 * placement, point transforms, mates, deletion with save and reopen, and interference.
 * AssemblyAsync is the fixture each async test starts from. Call turns key/value tuples into the
 * tool's argument dictionary, and Add and Mate put the file path or mate type in front. Component
 * indices in the assertions follow insertion order: [0] is the plate and [1]–[3] are the pins.
 */
using Kompas.Mcp.Core.Assemblies;

namespace Kompas.Mcp.Tests;

public sealed class AssemblyTests
{
    /// <summary>
    /// One temporary directory serves every test in the class, so each fixture run saves the two
    /// part files to the same paths again.
    /// </summary>
    private static readonly string Dir = Directory.CreateTempSubdirectory("asm").FullName;

    // Плита 40×20×10 at 0; Штифт Ø10×30 through it, standing on it, far off on its side
    private static async Task<TestServer> AssemblyAsync()
    {
        var server = await TestServer.StartAsync();
        // Each shape is saved as its own .m3d before the assembly exists, because
        // assembly_add_component takes a file path. The names double as file names, so Add(server,
        // "Плита") finds the file saved here.
        foreach (var (name, shape) in new[] { ("Плита", new Dictionary<string, object?> { ["kind"] = "block", ["length"] = 40, ["width"] = 20, ["height"] = 10 }),
                     ("Штифт", new() { ["kind"] = "cylinder", ["diameter"] = 10, ["height"] = 30 }) })
        {
            await server.TextAsync("document_create", new() { ["type"] = "part", ["name"] = name });
            await server.TextAsync("primitive", shape);
            await server.TextAsync("document_save", new() { ["path"] = Path.Combine(Dir, name + ".m3d") });
        }
        // Placement of the pins: [1] at (10, 10) sits inside the plate's 40×20 footprint and
        // passes through its 10 mm thickness. [2] starts at z = 10, on the plate's top face. [3]
        // lies at x = 100, turned 90° about X.
        await server.TextAsync("document_create", new() { ["type"] = "assembly" });
        await Add(server, "Плита");
        await Add(server, "Штифт", ("x", 10), ("y", 10));
        await Add(server, "Штифт", ("x", 20), ("y", 10), ("z", 10));
        await Add(server, "Штифт", ("x", 100), ("rx", 90));
        return server;
    }

    /// <summary>
    /// ToDictionary throws on a repeated key, so each tool argument may be passed only once per
    /// call.
    /// </summary>
    private static Task<string> Call(TestServer server, string tool, params (string K, object? V)[] args) =>
        server.TextAsync(tool, args.ToDictionary(a => a.K, a => a.V));

    /// <summary>
    /// The collection expression puts filePath first and then appends the caller's placement
    /// tuples.
    /// </summary>
    private static Task<string> Add(TestServer server, string name, params (string K, object? V)[] at) =>
        Call(server, "assembly_add_component", [("filePath", Path.Combine(Dir, name + ".m3d")), .. at]);

    private static Task<string> Mate(TestServer server, string type, params (string K, object? V)[] sides) =>
        Call(server, "assembly_add_mate", [("mateType", type), .. sides]);

    [Fact]
    public async Task ComponentsArePlacedAndTransformed()
    {
        await using var server = await AssemblyAsync();
        // The fixture has already inserted four components, so this fifth one is reported with
        // index 4.
        Assert.StartsWith("Компонент 'Штифт' вставлен в сборку, индекс 4, позиция (5, 0, 0), поворот (0°, 90°, 0°).",
            await Add(server, "Штифт", ("x", 5), ("ry", 90)));
        // A missing file comes back as reply text that the assertion can read, not as an exception
        // in the test.
        Assert.Contains("Нет.m3d» не найден или не читается", await Add(server, "Нет"));
        var list = await Call(server, "describe_model", ("sections", "components"));
        Assert.Contains("[3] Штифт: origin (100.00, 0.00, 0.00) мм, rx 90°, ry 0°, rz 0°", list);
        // Worked example: rotating (0, 0, 10) by +90° about X gives (0, −10, 0). Adding the
        // component origin (100, 0, 0) gives (100, −10, 0). The next call runs the same mapping
        // back with to = local.
        Assert.Contains("Точка (0, 0, 10) в системе компонента [3] → (100.000, -10.000, 0.000), мировая система сборки.",
            await Call(server, "assembly_transform_point", ("componentIndex", 3), ("x", 0), ("y", 0), ("z", 10)));
        Assert.Contains("→ (0.000, 0.000, 10.000), компонент [3]",
            await Call(server, "assembly_transform_point", ("componentIndex", 3), ("x", 100), ("y", -10), ("z", 0), ("to", "local")));
        // the top of [2], placed at (20, 10, 10), in its own system
        Assert.Contains("0.00, 30.00)", await Call(server, "list_faces", ("component", 2), ("normal", "Z")));
        // Fixing component [0] is then checked through the "(зафиксирован)" mark in the component
        // list.
        Assert.StartsWith("Компонент 'Плита' [0] зафиксирован.", await Call(server, "assembly_fix_component", ("componentIndex", 0)));
        Assert.Contains("[0] Плита (зафиксирован)", await Call(server, "describe_model", ("sections", "components")));
    }

    [Fact]
    public async Task MatesAreRecordedAndDeletedWithTheirComponent()
    {
        await using var server = await AssemblyAsync();
        // The point (15, 10, 20) is 5 mm from the axis of pin [1], which stands at (10, 10), and
        // lies above the plate top at z = 10. So it can lie only on that pin's cylindrical face.
        // Being the first mate, it gets index 0.
        var concentric = await Mate(server, "concentric", ("x1", 15), ("y1", 10), ("z1", 20), ("object2", "axis_z"));
        Assert.Contains("наложено (valid=True). Индекс сопряжения: 0. Сторона 1 → грань", concentric);
        Assert.Contains("(cylinder) компонента [1] «Штифт»; сторона 2 → axis_z сборки.", concentric);
        // This distance mate gets index 1 and is read back later in the mates section. It goes
        // away together with component [2].
        Assert.Contains("значение 5 мм", await Mate(server, "distance", ("faceIndex1", 0), ("componentIndex1", 0), ("object2", "plane_xy"), ("componentIndex2", 2), ("value", 5)));
        Assert.Contains("Индекс сопряжения: 2", await Mate(server, "angle", ("object1", "plane_yz"), ("componentIndex1", 0), ("object2", "axis_x"), ("componentIndex2", 3), ("value", 45)));
        // From here on, the rejected requests record nothing. After the deletions below, only the
        // angle mate is left.
        Assert.Contains("строго между 0 и 180", await Mate(server, "angle", ("object1", "plane_yz"), ("componentIndex1", 0), ("object2", "axis_x"), ("componentIndex2", 3), ("value", 180)));
        Assert.Contains("concentric нужны оси или грани вращения", await Mate(server, "concentric", ("faceIndex1", 0), ("componentIndex1", 0), ("object2", "axis_z")));
        Assert.Contains("tangency нужна криволинейная грань", await Mate(server, "tangency", ("object1", "plane_xy"), ("componentIndex1", 0), ("object2", "plane_xy")));
        Assert.Contains("на одном компоненте [0]", await Mate(server, "parallel", ("object1", "plane_xy"), ("componentIndex1", 0), ("object2", "plane_xz"), ("componentIndex2", 0)));
        // At (0, 0, 50) the point is above every body: the plate ends at z = 10 and the highest
        // pin at z = 40. No face holds it, and the reply names the nearest one instead.
        Assert.Contains("не на грани компонента (ближайшая в", await Mate(server, "coincidence", ("x1", 0), ("y1", 0), ("z1", 50), ("object2", "origin")));
        Assert.Contains("Грани компонента [0] (сторона 1) [99] нет", await Mate(server, "coincidence", ("faceIndex1", 99), ("componentIndex1", 0), ("object2", "origin")));
        var mates = await Call(server, "describe_model", ("sections", "mates"));
        Assert.Contains("[1] distance: грань [0] (plane) компонента [0] «Плита» ↔ plane_xy компонента [2] «Штифт»", mates);
        // Deleting component [2] also drops the distance mate that referenced it. The old
        // component [3] is renumbered to [2], as the reopened file shows below.
        Assert.Contains("Вместе с ним удалено сопряжений: 1", await Call(server, "assembly_delete", ("target", "component"), ("index", 2)));
        Assert.StartsWith("Сопряжение удалено: 'concentric' [0].", await Call(server, "assembly_delete", ("target", "mate"), ("index", 0)));
        Assert.Contains("Сопряжения: 1\n  [0] angle", await Call(server, "describe_model", ("sections", "mates")));
        // Save, close and reopen show that the remaining angle mate and its renumbered component
        // survive the .a3d round trip.
        var path = Path.Combine(Dir, "Сборка.a3d");
        await server.TextAsync("document_save", new() { ["path"] = path });
        await server.TextAsync("document_close");
        await server.TextAsync("document_open", new() { ["path"] = path });
        Assert.Contains("[0] angle: plane_yz компонента [0] «Плита» ↔ axis_x компонента [2] «Штифт»", await Call(server, "describe_model", ("sections", "mates")));
        // A fresh assembly has no components, so even the origin lies on no component face.
        await server.TextAsync("document_create", new() { ["type"] = "assembly" });
        Assert.Contains("не на грани компонента", await Mate(server, "coincidence", ("x1", 0), ("y1", 0), ("z1", 0), ("object2", "origin")));
    }

    [Fact]
    public async Task InterferenceFromPlacedBodies()
    {
        await using var server = await AssemblyAsync();
        // A null gap is still passed as an explicit null argument, because the tuple is always
        // included.
        Task<string> Check(int a, int b, double? gap = null) => Call(server, "assembly_check_interference", ("componentIndex1", a), ("componentIndex2", b), ("gap", gap));
        // Worked example: the pin's Ø10 cylinder crosses the 10 mm plate, so the shared volume is
        // π·5²·10 ≈ 785.4 mm³, which the 7\d\d pattern accepts.
        Assert.Matches(@"'Плита' \[0\] ↔ 'Штифт' \[1\]: взаимопроникновение, общий объём 7\d\d\.\d+ мм³\. Детали занимают общий объём", await Check(0, 1));
        // Pin [2] stands on the plate's top face, so the two touch without sharing any volume.
        Assert.Contains("касание — общего объёма нет.", await Check(0, 2));
        var far = await Check(0, 3, 100);
        // Worked example: pin [3] has its axis at x = 100 and a radius of 5, and the plate ends at
        // x = 40, so the gap is 100 − 5 − 40 = 55 mm.
        Assert.Contains("пересечений нет, расстояние 55 мм. Зазор измерен между (40; ", far);
        // With a search gap of 10 mm, shorter than the 55 mm distance, the reply says nothing
        // closer was found.
        Assert.Contains("Ничего ближе 10 мм не найдено.", await Check(0, 3, 10));
    }

    [Fact]
    public void ParsersReadToolWords()
    {
        // The parsers trim surrounding spaces and ignore letter case.
        Assert.Equal(MateType.Tangency, Mates.Parse(" Tangency "));
        Assert.Equal(MateAlignment.Opposite, Mates.ParseAlignment("OPPOSITE"));
        // An unknown mate word throws ArgumentException, and its message lists the accepted words.
        Assert.Contains("Допустимо: coincidence | distance", Assert.Throws<ArgumentException>(() => Mates.Parse("glue")).Message);
        Assert.Equal(MateDatum.PlaneXz, MateDatums.Parse("plane_xz"));
        Assert.Equal(AssemblyDeleteTarget.Mate, AssemblyDeleteTargets.Parse("mate"));
    }
}
