using System.Text.Json;
using System.Text.RegularExpressions;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Validation;
using Microsoft.Extensions.DependencyInjection;

namespace Kompas.Mcp.Tests;

public class FeatureTests
{
    private static string Id(string reply) => Regex.Match(reply, @"(op|sk)_\d+").Value;

    private static Task<string> Call(TestServer s, string tool, object args) =>
        s.TextAsync(tool, JsonSerializer.Deserialize<Dictionary<string, object?>>(JsonSerializer.Serialize(args)));

    private static object[] Rect(double x1, double y1, double x2, double y2) => [new { type = "rectangle", points = new[] { new[] { x1, y1 }, [x2, y2] } }];

    private static async Task<string> SketchAsync(TestServer s, object entities, string plane = "XOY", double offset = 0) =>
        Id(await Call(s, "sketch_create", new { plane, offset, entities }));

    /// <summary>Деталь с плитой 40×20×5 на XOY; хендл её эскиза.</summary>
    private static async Task<string> PlateAsync(TestServer s)
    {
        await Call(s, "document_create", new { type = "part" });
        string sketch = await SketchAsync(s, Rect(0, 0, 40, 20));
        Assert.Contains("объём 4000 мм³", await Call(s, "extrude", new { sketchId = sketch, depth = 5 }));
        return sketch;
    }

    [Fact]
    public async Task PrimitiveLinksExpressionAndRefusesMissingSize()
    {
        await using var s = await TestServer.StartAsync();
        await Call(s, "document_create", new { type = "part" });
        await Call(s, "set_variable", new { variables = new[] { new { name = "L", expression = "10" } } });
        string block = await Call(s, "primitive", new { kind = "block", length = "L", width = 20, height = 5 });
        Assert.Matches(@"создан отдельным телом\. Хендл операции: op_\d+\. «Длина» связан: L = 10\.\nПроверка построения: ошибок нет; тел: 1, объём 1000 мм³", block);
        Assert.Contains("kind=cone требует diameter, height", await Call(s, "primitive", new { kind = "cone" }));
    }

    [Fact]
    public async Task ExtrudeCutChoosesSideAndVerdictsFlagContradictions()
    {
        await using var s = await TestServer.StartAsync();
        await PlateAsync(s);
        object circle = new[] { new { type = "circle", points = new[] { new[] { 10.0, 10 } }, radius = 2 } };
        string cut = await Call(s, "extrude", new { sketchId = await SketchAsync(s, circle), mode = "cut", depth = 5 });
        Assert.Contains("Сторону выбрал сервер", cut);
        Assert.Contains("объём 3937.168 мм³", cut);
        string none = await Call(s, "extrude", new { sketchId = await SketchAsync(s, circle), mode = "cut", depth = 5, forward = true });
        Assert.Contains("⚠ Сверка с запросом: вырез не убрал материала", none);
        string square = await SketchAsync(s, Rect(0, 0, 5, 5));
        string inside = await Call(s, "extrude", new { sketchId = square, depth = 3 });
        Assert.Contains("⚠ Сверка с запросом: габарит по +Z не вырос", inside);
        Assert.Contains("throughAll — только у cut", await Call(s, "extrude", new { sketchId = square, throughAll = true }));
    }

    [Fact]
    public async Task RevolveSweepAndLoftBuildTheirPieces()
    {
        await using var s = await TestServer.StartAsync();
        await Call(s, "document_create", new { type = "part" });
        object ring = new object[] { Rect(10, 0, 20, 5)[0], new { type = "axis", points = new[] { new[] { 0.0, 0 }, [0, 10] } } };
        Assert.Contains("объём 1178.097 мм³", await Call(s, "revolve", new { sketchId = await SketchAsync(s, ring, "XOZ"), angle = 90 }));
        string profile = await SketchAsync(s, Rect(80, 0, 90, 10), "XOZ");
        string path = await SketchAsync(s, new[] { new { type = "line", points = new[] { new[] { 85.0, 0 }, [85, -40] } } });
        Assert.Contains("объём 5178.097 мм³", await Call(s, "sweep", new { profileSketchId = profile, pathSketchId = path }));
        object Circle(double r) => new[] { new { type = "circle", points = new[] { new[] { 0.0, 50 } }, radius = r } };
        string[] sections = [await SketchAsync(s, Circle(10)), await SketchAsync(s, Circle(5), offset: 20)];
        string loft = await Call(s, "loft", new { sketchIds = sections });
        Assert.Contains("объём 8843.289 мм³", loft);
        Assert.DoesNotContain("Сверка", loft);
        Assert.Contains("минимум два", await Call(s, "loft", new { sketchIds = new[] { sections[0] } }));
    }

    [Fact]
    public async Task FilletChamferShellAndDraftCutTheirCorners()
    {
        await using var s = await TestServer.StartAsync();
        await PlateAsync(s);
        Assert.Contains("объём 3750 мм³", await Call(s, "draft", new { faceIndices = new[] { 3 }, neutralPlane = "XOY", angle = 45 }));
        Assert.Contains("объём 3715.664 мм³", await Call(s, "fillet_edge", new { radius = 2, edgeIndices = new[] { 0 } }));
        Assert.Contains("объём 3713.164 мм³", await Call(s, "chamfer_edge", new { distance = 1, x = 40, y = 20, z = 2.5 }));
        Assert.Contains("В точке (1, 1, 1) нет ребра", await Call(s, "chamfer_edge", new { distance = 1, x = 1, y = 1, z = 1 }));
        await Call(s, "document_create", new { type = "part" });
        await Call(s, "primitive", new { kind = "block", length = 20, width = 20, height = 10 });
        Assert.Contains("объём 1084 мм³", await Call(s, "shell", new { faceIndices = new[] { 1 }, thickness = 1 }));
    }

    [Fact]
    public async Task RibFillsTheCornerOfABracket()
    {
        await using var s = await TestServer.StartAsync();
        await Call(s, "document_create", new { type = "part" });
        await Call(s, "primitive", new { kind = "block", length = 40, width = 10, height = 5 });
        await Call(s, "primitive", new { kind = "block", length = 5, width = 10, height = 30, result = "union" });
        string rib = await SketchAsync(s, new[] { new { type = "line", points = new[] { new[] { 5.0, -25 }, [30, -5] } } }, "XOZ", 5);
        Assert.Contains("переберите side", await Call(s, "rib", new { sketchId = rib, thickness = 2, side = "down" }));
        Assert.Contains("объём 4000 мм³", await Call(s, "rib", new { sketchId = rib, thickness = 2, side = "up" }));
    }

    [Fact]
    public async Task HoleSeriesGetsAHandleEachAndPatternsCopyIt()
    {
        await using var s = await TestServer.StartAsync();
        await PlateAsync(s);
        string through = await Call(s, "hole", new { diameter = 10, x = 20, y = 10, z = 5, throughAll = true });
        Assert.Contains("объём 3607.301 мм³", through);
        string series = await Call(s, "hole", new { diameter = 2, depth = 2, points = new[] { new { x = 5, y = 5, z = 5 }, new { x = 35, y = 5, z = 5 } } });
        Assert.Matches(@"Хендлы операций \(по порядку точек\): op_\d+, op_\d+\.", series);
        string linear = await Call(s, "pattern", new { kind = "linear", featureIds = new[] { Id(through) }, axis = "X", count = 2, step = 12 });
        Assert.Contains("объём 3202.035 мм³", linear);
        Assert.Contains("объём 6404.071 мм³", await Call(s, "pattern", new { kind = "mirror", plane = "XOZ" }));
    }

    [Fact]
    public async Task ThreadPicksNominalFromTheHoleAndLeavesGeometry()
    {
        await using var s = await TestServer.StartAsync();
        await PlateAsync(s);
        await Call(s, "hole", new { diameter = 10, x = 20, y = 10, z = 5, throughAll = true });
        string thread = await Call(s, "thread", new { faceIndex = 6 });
        Assert.Contains("Внутренняя резьба M12×1.75 длиной 5 мм по оси от (20, 10, 5) до (20, 10, 0)", thread);
        Assert.DoesNotContain("Сверка", thread);
        Assert.Contains("не цилиндрическая", await Call(s, "thread", new { faceIndex = 0 }));
    }

    [Fact]
    public async Task TreeEditsDeleteSuppressRenameAndRebuild()
    {
        await using var s = await TestServer.StartAsync();
        string sketch = await PlateAsync(s);
        string hole = Id(await Call(s, "hole", new { diameter = 10, x = 20, y = 10, z = 5, throughAll = true }));
        Assert.Contains($"{hole} «Отверстие:1»: исключён из расчёта.\nПроверка построения: ошибок нет; тел: 1, объём 4000 мм³",
            await Call(s, "feature_suppress", new { id = hole }));
        Assert.Contains("переименован в «Плита»", await Call(s, "feature_rename", new { featureIndex = 1, name = "Плита" }));
        Assert.Contains("Документ перестроен.", await s.TextAsync("rebuild"));
        Assert.Contains("Ветка эскиза «Эскиз:1» (каскадом с ней: «Плита») удалена", await Call(s, "feature_delete", new { featureIndex = 0 }));
        string stale = await Call(s, "extrude", new { sketchId = sketch, depth = 1 });
        Assert.Contains("не живой хендл", stale);
        Assert.Contains($"Живые хендлы: {hole}.", stale);
        Assert.Contains("Операция «Отверстие:1» удалена из дерева.", await Call(s, "feature_delete", new { id = hole }));
    }

    [Fact]
    public async Task VerdictsCompareWithTheStateBefore()
    {
        await using var s = await TestServer.StartAsync();
        await PlateAsync(s);
        var validation = s.Services.GetRequiredService<AutoValidation>();
        BoundingBox box = new() { MaxX = 40, MaxY = 20, MaxZ = 5 };
        PartBuildState was = new(4000, 1, box, []), smaller = was with { Volume = 3000, Box = box with { MaxZ = 4 } };
        Assert.Contains("⚠ Сверка с запросом: резьба не должна менять геометрию", await validation.AnnotateAsync("x", new GeometryUnchanged("резьба"), smaller));
        Assert.Contains("тело выросло в обратную сторону на 1 мм", await validation.AnnotateAsync("x", new AxialExtrusion(CoordinateAxis.Z, false, 1), smaller));
        Assert.Contains("вышло за огибающую сечений", await validation.AnnotateAsync("x", new SectionCoverage(box with { MaxX = 30 }, CoordinateAxis.Z, false), was with { Box = null }));
        Assert.DoesNotContain("Сверка", await validation.AnnotateAsync("x", new VolumeRemoval(), was with { Volume = 4001 }));
        validation.Enabled = false;
        Assert.Equal("x", await validation.AnnotateAsync("x", new VolumeRemoval(), was));
    }

    [Fact]
    public void InputParsersRefuseWhatTheToolsCannotTake()
    {
        Assert.Equal(new ParameterInput(0, "L/2"), ParameterInputs.Parse(JsonDocument.Parse("\"L/2\"").RootElement, "depth", 0));
        Assert.Equal(new ParameterInput(2.5), ParameterInputs.Parse("2.5", "depth", 0));
        Assert.Null(ParameterInputs.ParseOptional(" ", "depth"));
        Assert.Throws<BuildHandleInputException>(() => BuildHandleInputs.Parse(JsonDocument.Parse("3").RootElement, "sketchId"));
        Assert.Equal("op_4", BuildHandleInputs.Parse(" op_4 ", "id"));
        Assert.Equal(ThinSide.Both, ThinSides.Parse("BOTH"));
        Assert.Equal(PrimitiveResult.Cut, Primitives.ParseResult("subtract"));
        Assert.Contains("не принимает plane", Assert.Throws<ArgumentException>(() => PatternKinds.Parse("linear", 1, "X", 2, 5, "XOY", false, false)).Message);
        Assert.Contains("требует featureIds", Assert.Throws<ArgumentException>(() => PatternKinds.Parse("circular", 0, "Z", 3, 120, null, true, false)).Message);
        Assert.Throws<ArgumentException>(() => ExtrudeUntilFace.Validate(true, false, 2));
        Assert.Throws<ArgumentException>(() => ExtrudeUntilFace.Validate(false, false, null));
    }

    [Theory]
    [InlineData(null, null, 10, true, 10, 1.5)]
    [InlineData(null, null, 8.376, false, 10, 1.5)]
    [InlineData(null, 1.25, 8.7, false, 10, 1.25)]
    [InlineData(16.0, null, 3, true, 16, 2)]
    public void ThreadNominalFollowsTheFace(double? diameter, double? pitch, double face, bool outer, double nominal, double step) =>
        Assert.Equal((nominal, step), new ThreadRequest(diameter, pitch, null, false).Resolve(face, outer));
}
