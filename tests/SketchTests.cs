using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Tests;

public class SketchTests
{
    private static readonly object Rect = new { type = "rectangle", points = new[] { new[] { 0, 0 }, new[] { 10, 2 } } };

    private static async Task<TestServer> Part()
    {
        var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", new() { ["type"] = "part" });
        return server;
    }

    private static SketchEntityInput E(string type, double[][] points, double radius = 0) =>
        new() { Type = type, Points = [.. points.Select(p => p.Select(v => (object)v).ToArray())], Radius = radius };

    private static string Handle(string text) => text.Split("Хендл эскиза: ")[1].Split('.')[0];

    [Fact]
    public async Task CreateDescribeUpdateSketch()
    {
        await using var server = await Part();
        var created = await server.TextAsync("sketch_create", new() { ["plane"] = "XOY", ["entities"] = new[] { Rect } });
        Assert.StartsWith("Эскиз создан на плоскости XOY, добавлено примитивов: 1, закрыт", created);
        var id = Handle(created);
        Assert.StartsWith("sk_", id);
        var described = await server.TextAsync("sketch_describe", new() { ["sketchId"] = id });
        Assert.Contains("(закрыт), примитивов 4 — line: 4. габарит X [0; 10], Y [0; 2], 10 × 2 мм", described);
        Assert.Contains("[1] line (10, 0) – (10, 2)", described);
        var updated = await server.TextAsync("sketch_update", new()
        {
            ["sketchId"] = id,
            ["entities"] = new[] { new { type = "circle", points = new[] { new[] { 5, 5 } }, radius = 5 } },
            ["dimensions"] = new[] { new { kind = "diameter", entity = 0, value = "4*2+2" } },
        });
        Assert.StartsWith("Эскиз " + id + " переиздан (заменено: удалено объектов 4 (примитивы вместе с размерами), построено примитивов 1), габарит 10.000×10.000 мм", updated);
        Assert.Contains("Размеры: diameter [0] = 10.", updated);
        Assert.Contains("добавлено", await server.TextAsync("sketch_create", new() { ["plane"] = "XOZ", ["offset"] = "10/2", ["entities"] = new[] { Rect } }));
        Assert.Contains("не живой хендл", await server.TextAsync("sketch_describe", new() { ["sketchId"] = "sk_999" }));
    }

    [Fact]
    public async Task CreateOnAuxiliaryPlanesEmptyAndWithDimensions()
    {
        await using var server = await Part();
        Assert.Contains("Нормаль плоскости: (0, -0.5, 0.866)",
            await server.TextAsync("sketch_create", new() { ["plane"] = "XOY", ["planeAngle"] = 30, ["planeAxis"] = "X" }));
        var points = await server.TextAsync("sketch_create", new()
        {
            ["planePoints"] = new[] { new { x = 0, y = 0, z = 5 }, new { x = 1, y = 0, z = 5 }, new { x = 0, y = 1, z = 5 } },
        });
        Assert.Contains("пустой", points);
        Assert.Contains("Нормаль плоскости: (0, 0, 1)", points);
        var dimensioned = await server.TextAsync("sketch_create", new()
        {
            ["plane"] = "YOZ",
            ["entities"] = new object[] { new { type = "line", points = new[] { new[] { 0, 0 }, new[] { 8, 0 } } }, new { type = "point", points = new[] { new[] { 20, 20 } } } },
            ["dimensions"] = new object[] { new { kind = "length", entity = 0, value = 8 }, new { kind = "distance", entity = 0, to = new { @ref = "origin" }, value = 0 } },
        });
        Assert.Contains("Размеры: length [0] = 8; distance [0] = 0.", dimensioned);
        Assert.DoesNotContain("не привязан", dimensioned);
    }

    [Fact]
    public async Task MeasureTextThicknessAndFragments()
    {
        await using var server = await Part();
        var text = await server.TextAsync("measure_text", new() { ["text"] = "ABCD", ["height"] = 10, ["fontName"] = "NoSuchFont 123" });
        Assert.StartsWith("Надпись «ABCD»: габарит глифов 26.6×10 мм", text);
        Assert.Contains("ширина ячейки строки 28 мм. ⚠ Шрифт «NoSuchFont 123» не найден", text);
        var thick = await server.TextAsync("sketch_measure_thickness", new() { ["entities"] = new[] { Rect }, ["resolution"] = 0.05 });
        Assert.StartsWith("Силуэт: областей 1, ширина штриха 2 мм, самое узкое место 2 мм", thick);
        Assert.Contains("0.9 → 1\n  1.1 → 0", thick);
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "a.frw");
        Assert.Contains("Примитивов: 4, габарит содержимого 10×2 мм", await server.TextAsync("fragment_create", new() { ["path"] = path, ["entities"] = new[] { Rect } }));
        Assert.Contains("не чертёж и не фрагмент", await server.TextAsync("fragment_place", new() { ["path"] = path }));
        await server.TextAsync("document_create", new() { ["type"] = "fragment" });
        var placed = await server.TextAsync("fragment_place", new() { ["path"] = path, ["x"] = 100, ["angle"] = 90, ["mode"] = "explode" });
        Assert.EndsWith("вставлен (explode). Состав документа: отрезков 4; габарит 2×10 мм, X [98; 100], Y [0; 10].", placed);
        Assert.Contains("вставок фрагментов 1", await server.TextAsync("fragment_place", new() { ["path"] = path, ["mode"] = "reference" }));
    }

    [Theory]
    [InlineData("{\"plane\":\"XOY\",\"faceIndex\":1}", "Задано сразу несколько способов")]
    [InlineData("{\"planeAngle\":30,\"faceIndex\":1}", "planeAngle поворачивает базовую плоскость")]
    [InlineData("{\"plane\":\"XOY\",\"planeAngle\":30,\"planeAxis\":\"Z\"}", "planeAxis=Z не лежит в плоскости XOY")]
    [InlineData("{\"planePoints\":[{\"x\":0,\"y\":0,\"z\":0},{\"x\":1,\"y\":1,\"z\":1},{\"x\":2,\"y\":2,\"z\":2}]}", "лежат на одной прямой")]
    [InlineData("{\"plane\":\"XOY\",\"minSegment\":1,\"entities\":[{\"type\":\"fillet\",\"points\":[[0,0]],\"radius\":1}]}", "fillet не работает вместе с minSegment")]
    [InlineData("{\"plane\":\"XOY\",\"minSegment\":1,\"entities\":[{\"type\":\"point\",\"points\":[[0,0]]}],\"dimensions\":[{\"kind\":\"length\",\"entity\":0,\"value\":1}]}", "dimensions не работают вместе с minSegment")]
    [InlineData("{\"plane\":\"XOY\",\"entities\":[{\"type\":\"circle\",\"points\":[[0,0]],\"radius\":\"nosuch*2\"}]}", "entities[0].radius: выражение «nosuch*2» не вычисляется")]
    [InlineData("{\"plane\":\"XOY\",\"entities\":[{\"type\":\"spline\"}]}", "type — одно из: line | polyline")]
    public async Task WrongCombinationsAreRefused(string json, string message)
    {
        await using var server = await Part();
        var args = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object?>>(json)!;
        Assert.Contains(message, await server.TextAsync("sketch_create", args));
    }

    [Fact]
    public void EntitiesParseFromInputsFilesAndExpressions()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "{\"entities\":[{\"type\":\"arc\",\"points\":[[1,0],[0,1],[-1,0]]},{\"type\":\"polyline\",\"points\":[[0,0],[1,0],[1,1]],\"closed\":true}]}");
        var parsed = SketchEntityInputs.Parse([E("line", [[0, 0], [3, 4]])], file);
        Assert.Equal(["line", "arc", "polyline"], parsed.Select(e => e.Type));
        Assert.Equal((0.0, 180.0, 1.0), (parsed[1].StartAngle, Math.Round(parsed[1].EndAngle, 9), Math.Round(parsed[1].Radius, 9)));
        Assert.True(parsed[2].Closed);
        var raw = new SketchEntityInput { Type = "circle", Points = [["w/2", 0.0]], Radius = "w" };
        var found = SketchEntityExpressions.Collect([raw], "entities");
        Assert.Equal(["entities[0].points[0][0]", "entities[0].radius"], found.Select(f => f.Name));
        var circle = SketchEntityInputs.Parse(SketchEntityExpressions.Substitute([raw], [5, 10]), (string?)null)[0];
        Assert.Equal(((5.0, 0.0), 10.0), (circle.Points[0], circle.Radius));
        Assert.Throws<ArgumentException>(() => SketchEntityInputs.Parse([raw], (string?)null));
        Assert.Throws<ArgumentException>(() => SketchEntityInputs.Parse([E("rectangle", [[0, 0], [0, 5]])], (string?)null));
    }

    [Fact]
    public void CleanupDropsShortSegmentsAndClosesNeighbours()
    {
        var lines = SketchEntityInputs.Parse([E("line", [[0, 0], [10, 0]]), E("line", [[10, 0], [10, 0.2]]), E("line", [[10, 0.2], [0, 10]])], (string?)null);
        var result = ContourCleanup.Apply(lines, 0.5);
        Assert.Equal(2, result.Entities.Count);
        Assert.Equal((10.0, 0.1), result.Entities[0].Points[1]);
        Assert.Equal((10.0, 0.1), result.Entities[1].Points[0]);
        Assert.Equal("Чистка контура (minSegment=0.5 мм): выброшено примитивов 1 из 3.", result.Describe());
        var poly = ContourCleanup.Apply(SketchEntityInputs.Parse([E("polyline", [[0, 0], [5, 0], [5, 0.1], [5, 5]])], (string?)null), 1);
        Assert.Equal(3, poly.Entities[0].Points.Count);
    }

    [Fact]
    public void DimensionsParseGroupAndAnchor()
    {
        var entities = SketchEntityInputs.Parse([E("line", [[0, 0], [10, 0]]), E("line", [[10, 0], [10, 5]]), E("circle", [[30, 0]], 2)], (string?)null);
        Assert.Equal([[0, 1], [2]], SketchDimensions.Groups(entities).Select(g => g.ToArray()));
        var dims = SketchDimensions.Parse([new() { Kind = "Length", Entity = 0, Value = 10 }, new() { Kind = "radius", Entity = 2, Value = "r" }], entities);
        Assert.Equal([SketchDimensionKind.Length, SketchDimensionKind.Radius], dims.Select(d => d.Kind));
        Assert.True(dims[1].Value.IsExpression);
        var fixes = SketchDimensions.EntitiesToFix(entities, SketchDimensions.Groups(entities), dims);
        Assert.Equal([1], fixes.Select(f => f.Entity));
        Assert.Contains("зафиксированы примитивы [1]", SketchDimensions.DescribeAnchoring(fixes, false));
        Assert.Equal("", SketchDimensions.DescribeAnchoring([], true));
        foreach (var bad in new SketchDimensionInput[]
        {
            new() { Kind = "radius", Entity = 0, Value = 1 }, new() { Kind = "length", Entity = 5, Value = 1 },
            new() { Kind = "distance", Entity = 0, Value = 1 }, new() { Kind = "length", Entity = 0 },
            new() { Kind = "angle", Entity = 0, To = new() { Ref = "origin" }, Value = 1 }, new() { Kind = "length", Entity = 0, Value = -1 },
        })
            Assert.Throws<ArgumentException>(() => SketchDimensions.Parse([bad], entities));
    }

    [Fact]
    public void ThicknessOfRingAndOpenContour()
    {
        var ring = SketchEntityInputs.Parse([E("circle", [[0, 0]], 10), E("circle", [[0, 0]], 7)], (string?)null);
        var m = SilhouetteMeasure.Measure(ring, 0.1, [1, 2]);
        Assert.Equal(3, Math.Round(m.NarrowestWidth, 1));
        Assert.Equal([(1.0, 1), (2.0, 0)], m.Table);
        var open = SketchEntityInputs.Parse([E("line", [[0, 0], [10, 0]]), E("line", [[10, 0], [10, 5]])], (string?)null);
        Assert.Contains("Контур не замкнут", Assert.Throws<ArgumentException>(() => SilhouetteMeasure.Measure(open, 0, null)).Message);
    }
}
