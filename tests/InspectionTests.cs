using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Query;
using Kompas.Mcp.Host.Resources;
using ModelContextProtocol.Protocol;
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Tests;

public class InspectionTests
{
    /// <summary>Брусок 20×10×5 и, если hole, сквозное отверстие Ø4 в его середине.</summary>
    private static async Task<TestServer> Block(bool hole = true)
    {
        var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", new() { ["type"] = "part" });
        await server.TextAsync("primitive", new() { ["kind"] = "block", ["length"] = 20, ["width"] = 10, ["height"] = 5 });
        if (hole)
            await server.TextAsync("primitive", new() { ["kind"] = "cylinder", ["x"] = 10, ["y"] = 5, ["diameter"] = 4, ["height"] = 5, ["result"] = "subtract" });
        return server;
    }

    [Fact]
    public async Task DescribeModelReadsAskedSectionsAsTextAndJson()
    {
        await using var server = await Block();
        var all = await server.CallAsync("describe_model");
        var text = string.Join("\n", all.Content.OfType<TextContentBlock>().Select(b => b.Text));
        Assert.Contains("Габарит: 20.00 × 10.00 × 5.00 мм", text);
        Assert.Contains("Масса: 7.37 г при плотности 7.86 г/см³; объём 937.17 мм³, площадь 737.70 мм², центр масс (10.00, 5.00, 2.50) мм", text);
        Assert.Contains("Топология: граней 7 (plane 6, cylinder 1), рёбер 14 (line 12, circle 2)", text);
        Assert.Contains("Дерево: узлов 2", text);
        Assert.Contains("Узлов в ошибке нет", text);
        Assert.DoesNotContain("Выделено", text);
        var json = all.StructuredContent!.Value;
        Assert.Equal(6, json.GetProperty("faceTypes").GetProperty("plane").GetInt32());
        Assert.Equal(937.1681, json.GetProperty("mass").GetProperty("volume").GetDouble());
        Assert.False(json.GetProperty("needsRebuild").GetBoolean());
        var extra = await server.TextAsync("describe_model", new() { ["sections"] = "selection, appearance" });
        Assert.Contains("Выделено: ничего", extra);
        Assert.Contains("Оформление: цвет #A8B4C0, непрозрачно", extra);
        Assert.Contains("без component", await server.TextAsync("describe_model", new() { ["sections"] = "appearance", ["component"] = 0 }));
        Assert.Contains("компонентов нет", await server.TextAsync("describe_model", new() { ["component"] = 0 }));
        Assert.Contains("Неизвестный раздел 'boxx'", await server.TextAsync("describe_model", new() { ["sections"] = "boxx" }));
    }

    [Fact]
    public async Task MeasureGivesDistanceAngleAndPoints()
    {
        await using var server = await Block();
        Assert.StartsWith("грань [1] ↔ плоскость XY: расстояние 5.000 мм, угол 0.00°; ближайшие точки",
            await server.TextAsync("measure", new() { ["kind1"] = "face", ["index1"] = 1, ["kind2"] = "plane_xy" }));
        Assert.StartsWith("ребро [12] ↔ начало координат: расстояние 9.181 мм, угол не определён",
            await server.TextAsync("measure", new() { ["kind1"] = "edge", ["index1"] = 12, ["kind2"] = "origin" }));
        Assert.Contains("угол 90.00°", await server.TextAsync("measure",
            new() { ["kind1"] = "face", ["x1"] = 20, ["y1"] = 5, ["z1"] = 2, ["kind2"] = "axis_z" }));
        Assert.Contains("Грани в точке (30, 5, 2) нет: ближайший объект [3] в 10.000 мм", await server.TextAsync("measure",
            new() { ["kind1"] = "face", ["x1"] = 30, ["y1"] = 5, ["z1"] = 2, ["kind2"] = "origin" }));
        Assert.Contains("Ребра [99] нет: индексы 0…13", await server.TextAsync("measure", new() { ["kind1"] = "edge", ["index1"] = 99, ["kind2"] = "origin" }));
    }

    [Fact]
    public async Task MeasureSectionSumsBodiesAboutCommonCentroid()
    {
        await using var server = await Block(hole: false);
        Assert.Contains("площадь 200.00 мм², центр тяжести (10.00, 5.00, 2.00) мм, габарит 20.00 × 10.00 × 0.00 мм от (0.00, 0.00, 2.00) до (20.00, 10.00, 2.00); "
            + "центральные моменты инерции Ix = 1666.67 мм⁴, Iy = 6666.67 мм⁴; моменты сопротивления Wx = 333.33 мм³, Wy = 666.67 мм³.",
            await server.TextAsync("measure_section", new() { ["plane"] = "XOY", ["offset"] = 2 }));
        Assert.Contains("не пересекает тела модели", await server.TextAsync("measure_section", new() { ["plane"] = "XOY", ["offset"] = 9 }));
        await server.TextAsync("primitive", new() { ["kind"] = "block", ["x"] = 30, ["length"] = 20, ["width"] = 10, ["height"] = 5 });
        var both = await server.TextAsync("measure_section", new() { ["plane"] = "XOZ", ["offset"] = 5 });
        Assert.StartsWith("Сечение XOZ при y = 5 мм (все твёрдые тела): площадь 200.00 мм², центр тяжести (25.00, 5.00, 2.50)", both);
        Assert.Contains("Ix = 416.67 мм⁴, Iz = 51666.67 мм⁴; моменты сопротивления Wx = 166.67 мм³, Wz = 2066.67 мм³", both);
        Assert.Contains("площадь 50.00 мм²", await server.TextAsync("measure_section", new() { ["plane"] = "YOZ", ["offset"] = 10, ["bodyIndex"] = 0 }));
        Assert.Contains("Тела [5] нет", await server.TextAsync("measure_section", new() { ["plane"] = "XOZ", ["offset"] = 5, ["bodyIndex"] = 5 }));
    }

    [Fact]
    public async Task ListFacesFiltersDetailsAndHidesBeyondSixty()
    {
        await using var server = await Block();
        Assert.Contains("Граней: 7 (plane 6, cylinder 1)", await server.TextAsync("list_faces"));
        var top = await server.TextAsync("list_faces", new() { ["normal"] = "Z" });
        Assert.Contains("[1] plane, площадь 187.43 мм², нормаль (0.000, 0.000, 1.000), центр (10.00, 5.00, 5.00) ⚠ центр вне грани", top);
        Assert.Contains("радиус 2.00 мм", await server.TextAsync("list_faces", new() { ["type"] = "cylinder" }));
        Assert.StartsWith("Грань [6]: cylinder, площадь 62.83 мм², рёбер 2", await server.TextAsync("list_faces", new() { ["index"] = 6 }));
        Assert.Contains("Неизвестный тип грани 'spline'", await server.TextAsync("list_faces", new() { ["type"] = "spline" }));
        for (int i = 0; i < 9; i++)
            await server.TextAsync("primitive", new() { ["kind"] = "block", ["z"] = 10 + 2 * i, ["length"] = 1, ["width"] = 1, ["height"] = 1 });
        var many = await server.TextAsync("list_faces");
        Assert.StartsWith("Граней: 61 (plane 60, cylinder 1)\nиндексы: 0,1,", many);
        Assert.EndsWith("(подробности скрыты — сузьте отбор, чтобы увидеть площади, нормали и центры)", many);
    }

    [Fact]
    public async Task ListEdgesFiltersAndTellsAdjacentFaces()
    {
        await using var server = await Block();
        Assert.Contains("Рёбер под отбор: 2 (circle 2)", await server.TextAsync("list_edges", new() { ["type"] = "circle" }));
        Assert.Equal("Ребро [12]: circle, длина 12.57 мм, convex 90.0°, смежные грани: [0] plane / [6] cylinder, "
            + "концы (12.00, 5.00, 0.00) → (12.00, 5.00, 0.00), радиус 2.00 мм, центр (10.00, 5.00, 0.00)",
            await server.TextAsync("list_edges", new() { ["index"] = 12 }));
        Assert.Contains("индексы: 1,4,7,10,13", await server.TextAsync("list_edges", new() { ["faceIndex"] = 1 }));
        Assert.StartsWith("Под отбор не попало ни одно ребро", await server.TextAsync("list_edges", new() { ["convexity"] = "concave" }));
    }

    [Fact]
    public async Task SummaryResourceNeedsConnection()
    {
        await using var server = await TestServer.StartAsync();
        var uri = ActiveModelResources.ActivePrefix + "summary";
        Assert.Equal(ActiveModelResources.NotConnectedText, ((TextResourceContents)(await server.Client.ReadResourceAsync(uri)).Contents[0]).Text);
        await server.TextAsync("document_create", new() { ["type"] = "part" });
        await server.TextAsync("primitive", new() { ["kind"] = "block", ["length"] = 20, ["width"] = 10, ["height"] = 5 });
        var text = ((TextResourceContents)(await server.Client.ReadResourceAsync(uri)).Contents[0]).Text;
        Assert.Contains("Габарит: 20.00 × 10.00 × 5.00 мм", text);
        Assert.Contains("Тела: 1", text);
    }

    [Fact]
    public void SectionsParseWithErrorsPullingBodiesAndMass()
    {
        Assert.Equal((ModelSections)1023, ParseSections(null));
        Assert.Equal(ModelSections.Box | ModelSections.Mass, ParseSections(" Box , MASS"));
        Assert.Equal(ModelSections.Errors | ModelSections.Bodies | ModelSections.Mass, ParseSections("errors"));
        Assert.Throws<ArgumentException>(() => ParseSections("box,nope"));
    }

    [Fact]
    public void FiltersMatchNormalTypeAreaAndWindow()
    {
        var face = new FaceInfo { Index = 0, Type = "plane", Area = 50, Normal = (0, 0.2588, 0.966), Center = (1, 2, 3) };
        Assert.True(new FaceFilter { Normal = (0, 0, 1), Type = "Plane", MinArea = 50, MinZ = 3, MaxZ = 3 }.Matches(face));
        Assert.False(new FaceFilter { Normal = (0, 0, 1), NormalTolerance = 10 }.Matches(face));
        Assert.False(new FaceFilter { MaxX = 0.5 }.Matches(face));
        Assert.False(new FaceFilter { Normal = (0, 0, 1) }.Matches(face with { Normal = null }));
        var edge = new EdgeInfo { Index = 4, Type = "line", Start = (0, 0, 0), End = (5, 0, 0), Convexity = "convex" };
        Assert.True(new EdgeFilter { Convexity = "convex", FaceIndex = 1, MaxX = 5 }.Matches(edge, [4]));
        Assert.False(new EdgeFilter { MaxX = 4 }.Matches(edge, null));
        Assert.False(new EdgeFilter { FaceIndex = 1 }.Matches(edge, [3]));
        Assert.Throws<ArgumentException>(() => new EdgeFilter { Type = "spline" }.Validate());
    }

    [Fact]
    public void MeasureTargetTakesEachKindItsOwnWay()
    {
        Assert.Equal(new MeasureTarget("face", null, (1, 2, 3), 2), MeasureTarget.Parse(" Face", null, 1, 2, 3, "1", 2));
        Assert.Contains("неизвестный тип 'side'", Assert.Throws<ArgumentException>(() => MeasureTarget.Parse("side", 1, null, null, null, "1", null)).Message);
        Assert.Contains("не оба", Assert.Throws<ArgumentException>(() => MeasureTarget.Parse("body", 1, 0, 0, 0, "2", null)).Message);
        Assert.Contains("только индексом index1", Assert.Throws<ArgumentException>(() => MeasureTarget.Parse("edge", null, 0, 0, 0, "1", null)).Message);
        Assert.Contains("без индекса и точки", Assert.Throws<ArgumentException>(() => MeasureTarget.Parse("origin", 0, null, null, null, "1", null)).Message);
        Assert.Contains("всеми тремя координатами", Assert.Throws<ArgumentException>(() => MeasureTarget.Parse("face", null, 1, 2, null, "1", null)).Message);
    }

    [Fact]
    public void RenderersKeepUnitsAndRounding()
    {
        var box = new BoundingBox { MaxX = 1.005, MaxY = 2, MaxZ = 3 };
        var model = Render(new ModelDescription
        {
            Name = "Вал", NeedsRebuild = true, Box = box,
            Mass = new(1000, 1234.5678, 10, (0, 0, -0.004), 7.8),
        }, ModelSections.Box | ModelSections.Mass);
        Assert.Equal("Деталь «Вал»\n⚠ needsRebuild: модель ждёт пересборки — числа ниже до правок (вызовите rebuild).\n"
            + "Габарит: 1.00 × 2.00 × 3.00 мм от (0.00, 0.00, 0.00) до (1.00, 2.00, 3.00)\n"
            + "Масса: 1.235 кг при плотности 7.8 г/см³; объём 1000.00 мм³, площадь 10.00 мм², центр масс (0.00, 0.00, -0.00) мм", model);
        var section = new SectionResult(new(BasePlane.XOZ, -2.5, 0), 3.14159, (0, -2.5, 1), box, 1, 2, 3, 4);
        Assert.StartsWith("Сечение XOZ при y = -2.5 мм (тело [0]): площадь 3.14 мм²", SectionText.Render(section));
        Assert.Contains("Ix = 1.00 мм⁴, Iz = 2.00 мм⁴; моменты сопротивления Wx = 3.00 мм³, Wz = 4.00 мм³.", SectionText.Render(section));
        var origin = MeasureTarget.Parse("origin", null, null, null, null, "2", null);
        Assert.Equal("вершина [0] ↔ начало координат: расстояние 0.000 мм, угол не определён; ближайшие точки (0.00, 0.00, 0.00) и (0.00, 0.00, 0.00) (касание или пересечение).",
            MeasureText.Render(MeasureTarget.Parse("vertex", 0, null, null, null, "1", null), origin, new(0, null, (0, 0, 0), (0, 0, 0))));
        Assert.Equal("", EdgeCircular(new EdgeDetail { Index = 0, Type = "line" }));
    }
}
