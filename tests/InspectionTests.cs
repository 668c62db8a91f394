/*
 * Tests the read-only inspection tools and resources on small blocks built through the server. The
 * parsers, filters and renderers behind them are also called directly. Block creates the server in
 * _s on first use and then builds a part on it. Each server test disposes that server with await
 * using. Expected figures follow from the 20 × 10 × 5 block and its Ø4 hole.
 */
using Kompas.Mcp.Core.Query;
using Kompas.Mcp.Host.Resources;
using ModelContextProtocol.Protocol;
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Tests;

public class InspectionTests
{
    private TestServer? _s;

    // args: "name=value name=value"
    private Task<string> T(string tool, string args = "") => _s!.TextAsync(tool, args.Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Select(a => a.Split('=')).ToDictionary(a => a[0], a => int.TryParse(a[1], out int i) ? i : (object?)a[1]));

    /// <summary>Брусок 20×10×5; hole — с отверстием Ø4 посередине.</summary>
    private async Task<TestServer> Block(bool hole = true)
    {
        _s ??= await TestServer.StartAsync();
        await T("document_create", "type=part");
        await T("primitive", "kind=block length=20 width=10 height=5");
        if (hole) await T("primitive", "kind=cylinder x=10 y=5 diameter=4 height=5 result=subtract");
        return _s;
    }

    [Fact]
    public async Task DescribeModelAndSummaryReadTheModel()
    {
        _s = await TestServer.StartAsync();
        // Before any document exists, the summary resource returns the not-connected text.
        async Task<string> Summary() => ((TextResourceContents)(await _s.Client.ReadResourceAsync(ActiveModelResources.ActivePrefix + "summary")).Contents[0]).Text;
        Assert.Equal(ActiveModelResources.NotConnectedText, await Summary());
        await using var server = await Block();
        Assert.Contains("Габарит: 20.00 × 10.00 × 5.00 мм", await Summary());
        var all = await server.CallAsync("describe_model");
        var text = ((TextContentBlock)all.Content[0]).Text;
        // 20·10·5 − π·2²·5 = 1000 − 62.832 = 937.17 mm³; at 7.86 g/cm³ that is 0.93717 · 7.86 ≈
        // 7.37 g.
        Assert.Contains("Масса: 7.37 г при плотности 7.86 г/см³; объём 937.17", text);
        // Six box planes plus the hole wall; 12 box edges plus the hole's two circles.
        Assert.Contains("граней 7 (plane 6, cylinder 1), рёбер 14 (line 12, circle 2)", text);
        // Structured content carries the volume unrounded.
        Assert.Equal(937.1681, all.StructuredContent!.Value.GetProperty("mass").GetProperty("volume").GetDouble());
        Assert.Matches("^Выделено: ничего.*\nОформление: цвет #A8B4C0, непрозрачно", await T("describe_model", "sections=selection,appearance"));
        Assert.Contains("компонентов нет", await T("describe_model", "component=0"));
    }

    [Fact]
    public async Task MeasureGivesDistanceAngleAndPoints()
    {
        await using var server = await Block();
        Assert.StartsWith("грань [1] ↔ плоскость XY: расстояние 5.000 мм, угол 0.00°", await T("measure", "kind1=face index1=1 kind2=plane_xy"));
        Assert.StartsWith("ребро [12] ↔ начало координат: расстояние 9.181 мм, угол не", await T("measure", "kind1=edge index1=12 kind2=origin"));
        // A face can be found by a point; the x = 20 end face lies 20 mm from the Z axis.
        Assert.Contains("грань в точке (20, 5, 2) ↔ ось Z: расстояние 20.000 мм", await T("measure", "kind1=face x1=20 y1=5 z1=2 kind2=axis_z"));
        // A point off the body returns the nearest object and its distance instead.
        Assert.Contains("Грани в точке (30, 5, 2) нет: ближайший объект [3] в 10.000", await T("measure", "kind1=face x1=30 y1=5 z1=2 kind2=origin"));
    }

    [Fact]
    public async Task MeasureSectionSumsBodiesAboutCommonCentroid()
    {
        await using var server = await Block(hole: false);
        Assert.Contains("до (20.00, 10.00, 2.00); центральные моменты инерции Ix = 1666.67 мм⁴, Iy = 6666.67 мм⁴; моменты сопротивления Wx = 333.33 мм³, Wy = 666.67",
            await T("measure_section", "plane=XOY offset=2"));
        // z = 9 lies above the 5 mm block.
        Assert.Contains("не пересекает тела модели", await T("measure_section", "plane=XOY offset=9"));
        await T("primitive", "kind=block x=30 length=20 width=10 height=5");
        // The second block runs from x 30 to 50, leaving a gap, so the XOZ cut at y 5 meets both
        // bodies.
        var both = await T("measure_section", "plane=XOZ offset=5");
        Assert.StartsWith("Сечение XOZ при y = 5 мм (все твёрдые тела): площадь 200.00 мм², центр тяжести (25.00, 5.00, 2.50)", both);
        // Two 20 × 5 rectangles with centres at x 10 and 40 share centroid 25. Iz = 2·(5·20³/12 +
        // 100·15²) = 2·(3333.33 + 22500) = 51666.67, Ix = 2·20·5³/12 = 416.67, Wz = 51666.67/25
        // and Wx = 416.67/2.5.
        Assert.Contains("Ix = 416.67 мм⁴, Iz = 51666.67 мм⁴; моменты сопротивления Wx = 166.67 мм³, Wz = 2066.67", both);
        // bodyIndex limits the cut to one body: 10 × 5 = 50.
        Assert.Contains("(тело [0]): площадь 50.00", await T("measure_section", "plane=YOZ offset=10 bodyIndex=0"));
    }

    [Fact]
    public async Task ListFacesAndEdgesFilterAndDetail()
    {
        await using var server = await Block();
        // Top face: 200 − π·2² ≈ 187.43 mm².
        Assert.Contains("[1] plane, площадь 187.43 мм², нормаль (0.000, 0.000, 1.000), центр (10.00, 5.00, 5.00) ⚠", await T("list_faces", "normal=Z"));
        Assert.StartsWith("Грань [6]: cylinder, площадь 62.83 мм², рёбер 2", await T("list_faces", "index=6"));
        Assert.EndsWith("circle, длина 12.57 мм, convex 90.0°, смежные грани: [0] plane / [6] cylinder, концы (12.00, 5.00, 0.00) → (12.00, 5.00, 0.00), "
            + "радиус 2.00 мм, центр (10.00, 5.00, 0.00)", await T("list_edges", "index=12"));
        Assert.Contains("индексы: 1,4,7,10,13", await T("list_edges", "faceIndex=1"));
        Assert.StartsWith("Под отбор не попало ни одно ребро", await T("list_edges", "convexity=concave"));
        // Nine 1 mm cubes spaced above the block add 54 planar faces, 61 in all, and the listing
        // then hides per-face details.
        for (int i = 0; i < 9; i++) await T("primitive", $"kind=block z={10 + 2 * i} length=1 width=1 height=1");
        Assert.Matches("^Граней: 61 \\(plane 60, cylinder 1\\)\nиндексы: 0,1,.*\n\\(подробности скрыты", await T("list_faces"));
    }

    [Fact]
    public void SectionsFiltersAndTargetsFollowTheirRules()
    {
        // With no section list, every bit of 1023 is set.
        Assert.Equal((ModelSections)1023, ParseSections(null));
        Assert.Equal(ModelSections.Box | ModelSections.Mass, ParseSections(" Box , MASS"));
        // Asking for errors also brings in bodies and mass.
        Assert.Equal(ModelSections.Errors | ModelSections.Bodies | ModelSections.Mass, ParseSections("errors"));
        // The normal is about 15° off Z (cos 15° ≈ 0.966).
        var face = new FaceInfo { Index = 0, Type = "plane", Area = 50, Normal = (0, 0.2588, 0.966), Center = (1, 2, 3) };
        // Passes with the default normal tolerance; the type matches case-insensitively, and MinZ
        // = MaxZ = 3 brackets the centre's z.
        Assert.True(new FaceFilter { Normal = (0, 0, 1), Type = "Plane", MinArea = 50, MinZ = 3, MaxZ = 3 }.Matches(face));
        // A 10° tolerance rejects the same face.
        Assert.False(new FaceFilter { Normal = (0, 0, 1), NormalTolerance = 10 }.Matches(face));
        Assert.False(new FaceFilter { Normal = (0, 0, 1) }.Matches(face with { Normal = null }));
        var edge = new EdgeInfo { Index = 4, Type = "line", Start = (0, 0, 0), End = (5, 0, 0), Convexity = "convex" };
        // The second argument holds the edge indices that FaceIndex is checked against; 4 is in it
        // here but not in the next case.
        Assert.True(new EdgeFilter { Convexity = "convex", FaceIndex = 1, MaxX = 5 }.Matches(edge, [4]));
        Assert.False(new EdgeFilter { FaceIndex = 1 }.Matches(edge, [3]));
        string Fails(Action act) => Assert.Throws<ArgumentException>(act).Message;
        // Unknown values are rejected when set, and the message names the bad value.
        Assert.Contains("грани 'spline'", Fails(() => new FaceFilter { Type = "spline" }));
        Assert.Contains("раздел 'nope'", Fails(() => ParseSections("box,nope")));
        Assert.Contains("неизвестный тип 'side'", Fails(() => MeasureTarget.Parse("side", 1, null, null, null, "2", null)));
        // An edge is taken only by index, and a face point needs all three coordinates.
        Assert.Contains("только индексом index1", Fails(() => MeasureTarget.Parse("edge", null, 0, 0, 0, "1", null)));
        Assert.Contains("всеми тремя координатами", Fails(() => MeasureTarget.Parse("face", null, 1, 2, null, "1", null)));
    }

    [Fact]
    public void RenderersKeepUnitsAndRounding()
    {
        // 1234.5678 g renders as 1.235 kg, and −0.004 mm rounds to -0.00 but keeps its sign.
        var model = Render(new ModelDescription("Вал", NeedsRebuild: true, Mass: new(1000, 1234.5678, 10, (0, 0, -0.004), 7.8)), ModelSections.Mass);
        Assert.Matches("⚠ needsRebuild.*\nМасса: 1.235 кг при плотности 7.8 г/см³;.* центр масс \\(0.00, 0.00, -0.00\\) мм$", model);
        // Zero distance with no direction gives an undefined angle, and the two points coincide.
        Assert.EndsWith("угол не определён; ближайшие точки (0.00, 0.00, 0.00) и (0.00, 0.00, 0.00) (касание или пересечение).", MeasureText.Render(
            new("vertex", 0, null, null), new("origin", null, null, null), new(0, null, (0, 0, 0), (0, 0, 0))));
    }
}
