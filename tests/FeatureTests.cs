/*
 * Tests the modelling tools end to end by driving an in-process TestServer and checking reply
 * text, chiefly body volumes that follow from the shapes built. T sends a compact "tool
 * name=value" call and asserts on the reply. Sk, Rect, Circle and Plate build on T to make
 * sketches and a base plate, and Id pulls handles out of replies for later calls. AutoValidation
 * and the input parsers are also called directly, without the server.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Validation;
using Microsoft.Extensions.DependencyInjection;

namespace Kompas.Mcp.Tests;

public class FeatureTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance of this class for each test and runs InitializeAsync before it
    /// and DisposeAsync after it, so every test gets its own server.
    /// </summary>
    private TestServer _s = null!;

    public async Task InitializeAsync() => _s = await TestServer.StartAsync();
    public Task DisposeAsync() => _s.DisposeAsync().AsTask();

    // call: "tool name=value …", значение — слово или JSON (' вместо ").
    private async Task<string> T(string expected, string call)
    {
        // Splitting on spaces means no value may contain a space; the entity JSON built by Rect
        // and Circle has none.
        string[] words = call.Split(' ');
        // The limit of 2 keeps any further '=' inside the value. A value starting with a letter,
        // other than true or false, is sent as a plain string (handles, names, enum words).
        // Numbers, booleans, arrays and objects are parsed as JSON after single quotes become
        // double quotes. An empty value would fail at a[1][0].
        string reply = await _s.TextAsync(words[0], words[1..].Select(a => a.Split('=', 2)).ToDictionary(a => a[0],
            a => char.IsLetter(a[1][0]) && a[1] is not ("true" or "false") ? a[1] : (object?)JsonDocument.Parse(a[1].Replace('\'', '"')).RootElement));
        // An empty expected string matches any reply, so callers that only need a handle pass "".
        Assert.Contains(expected, reply);
        return reply;
    }

    /// <summary>
    /// Returns the first op_N or sk_N in the reply, or an empty string when none appears.
    /// </summary>
    private static string Id(string reply) => Regex.Match(reply, @"(op|sk)_\d+").Value;
    private async Task<string> Sk(string entities, string plane = "XOY", int offset = 0) => Id(await T("", $"sketch_create plane={plane} offset={offset} entities=[{entities}]"));
    /// <summary>
    /// The type argument lets the same two-point shape serve as a rectangle, a line segment or a
    /// revolve axis.
    /// </summary>
    private static string Rect(int x1, int y1, int x2, int y2, string type = "rectangle") => $"{{'type':'{type}','points':[[{x1},{y1}],[{x2},{y2}]]}}";
    private static string Circle(int x, int y, int r) => $"{{'type':'circle','points':[[{x},{y}]],'radius':{r}}}";
    private Task<string> Doc() => T("", "document_create type=part");

    // Новая деталь с плитой 40×20×5; хендл эскиза.
    private async Task<string> Plate()
    {
        await Doc();
        string sketch = await Sk(Rect(0, 0, 40, 20));
        // 40 × 20 × 5 = 4000 mm³; later volume checks add to or subtract from this.
        await T("объём 4000 мм³", $"extrude sketchId={sketch} depth=5");
        return sketch;
    }

    [Fact]
    public async Task PrimitiveShellAndRib()
    {
        await Doc();
        await T("", "set_variable variables=[{'name':'L','expression':'10'}]");
        // The length is bound to variable L, so the block is 10 × 20 × 5 = 1000 mm³.
        Assert.Matches(@"Хендл операции: op_\d+\. «Длина» связан: L = 10\.\n.+тел: 1, объём 1000 мм³", await T("", "primitive kind=block length=L width=20 height=5"));
        await T("требует diameter, height", "primitive kind=cone");
        await T("объём 424 мм³", "shell faceIndices=[1] thickness=1");
        await Doc();
        await T("", "primitive kind=cylinder diameter=10 height=10");
        await T("", "primitive kind=block x=50 length=20 width=20 height=20");
        await T("объём 4177.398 мм³", "shell faceIndices=[4] thickness=2");
        await Doc();
        await T("", "primitive kind=block length=40 width=10 height=5");
        await T("", "primitive kind=block length=5 width=10 height=30 result=union");
        string rib = await Sk(Rect(5, -25, 30, -5, "line"), "XOZ", 5);
        // Side down is expected to be refused with a hint to try the other side, and side up to
        // succeed.
        await T("переберите side", $"rib sketchId={rib} thickness=2 side=down");
        await T("объём 4000 мм³", $"rib sketchId={rib} thickness=2 side=up");
    }

    [Fact]
    public async Task ExtrudeCutSideAndVerdicts()
    {
        await Plate();
        // Circle r 2 cut through 5 mm: 4000 − π·2²·5 ≈ 4000 − 62.832 = 3937.168. With no direction
        // given, the server picks the side and says so.
        Assert.Contains("Сторону выбрал сервер", await T("объём 3937.168 мм³", $"extrude sketchId={await Sk(Circle(10, 10, 2))} mode=cut depth=5"));
        // Forcing forward here draws the result check's warning that the cut does not match the
        // request.
        await T("⚠ Сверка с запросом: вырез", $"extrude sketchId={await Sk(Circle(10, 10, 2))} mode=cut depth=5 forward=true");
        string square = await Sk(Rect(0, 0, 5, 5));
        // A 5 × 5 × 3 boss adds 75: 3937.168 + 75 = 4012.168, with no mismatch note.
        Assert.DoesNotContain("Сверка", await T("объём 4012.168 мм³", $"extrude sketchId={square} depth=3"));
        // throughAll is accepted only in cut mode.
        await T("только у cut", $"extrude sketchId={square} throughAll=true");
        await T("Сторону выбрал сервер", $"extrude sketchId={await Sk(Circle(30, 10, 2))} mode=cut throughAll=true");
        // The validator is fed hand-built before and after states, so no model is involved.
        var v = _s.Services.GetRequiredService<AutoValidation>();
        BoundingBox box = new() { MaxX = 40, MaxY = 20, MaxZ = 5 };
        // was is the 40 × 20 × 5 plate; smaller has lost volume and 1 mm of height.
        PartBuildState was = new(4000, 1, box, []), smaller = was with { Volume = 3000, Box = box with { MaxZ = 4 } };
        Assert.Contains("не должна менять геометрию", await v.AnnotateAsync("x", new GeometryUnchanged("резьба"), smaller));
        // Volume grew but MaxZ did not, so a forward extrusion along Z is flagged.
        Assert.Contains("по +Z не вырос", await v.AnnotateAsync("x", new AxialExtrusion(CoordinateAxis.Z, true, 3), was with { Volume = 5000 }));
        Assert.Contains("в обратную сторону на 1 мм", await v.AnnotateAsync("x", new AxialExtrusion(CoordinateAxis.Z, false, 1), smaller));
        Assert.Contains("за огибающую сечений", await v.AnnotateAsync("x", new SectionCoverage(box with { MaxX = 30 }, CoordinateAxis.Z, false), was with { Box = null }));
        Assert.DoesNotContain("Сверка", await v.AnnotateAsync("x", new VolumeRemoval(), was with { Volume = 5000 }));
        // A sketch at offset 30 extruded 25 mm backward reaches z = 5, the plate top, and draws no
        // mismatch note.
        Assert.DoesNotContain("Сверка", await T("", $"extrude sketchId={await Sk(Circle(20, 10, 2), offset: 30)} depth=25 forward=false"));
        // Once disabled, AnnotateAsync returns the text unchanged.
        v.Enabled = false;
        Assert.Equal("x", await v.AnnotateAsync("x", new VolumeRemoval(), was));
    }

    [Fact]
    public async Task ProfileWithHoleIsCut()
    {
        await Doc();
        // A circle inside the rectangle makes a profile with a hole: 40·20·10 − π·5²·10 = 8000 −
        // 785.398 = 7214.602.
        await T("объём 7214.602 мм³", $"extrude sketchId={await Sk(Circle(20, 10, 5) + "," + Rect(0, 0, 40, 20))} depth=10");
        await Doc();
        await T("объём 80791.756 мм³", $"revolve sketchId={await Sk(Rect(30, 0, 50, 20) + "," + Circle(40, 10, 5) + "," + Rect(0, 0, 0, 10, "axis"), "XOZ")} angle=360");
    }

    [Fact]
    public async Task RevolveSweepAndLoft()
    {
        await Doc();
        // Section 10 × 5 = 50 mm² with its centroid at radius 15, turned 90°: 50 · 15 · π/2 ≈
        // 1178.097.
        await T("объём 1178.097 мм³", $"revolve sketchId={await Sk(Rect(10, 0, 20, 5) + "," + Rect(0, 0, 0, 10, "axis"), "XOZ")} angle=90");
        string profile = await Sk(Rect(80, 0, 90, 10), "XOZ"), path = await Sk(Rect(85, 0, 85, -40, "line"));
        // A 10 × 10 profile swept along a 40 mm line adds 4000, giving 5178.097.
        await T("объём 5178.097 мм³", $"sweep profileSketchId={profile} pathSketchId={path}");
        string first = await Sk(Circle(0, 50, 10));
        // Frustum from r 10 to r 5 over 20 mm: π·20/3·(100 + 50 + 25) ≈ 3665.192, giving a total
        // of 8843.289.
        Assert.DoesNotContain("Сверка", await T("объём 8843.289 мм³", $"loft sketchIds=['{first}','{await Sk(Circle(0, 50, 5), offset: 20)}']"));
        await T("минимум два", $"loft sketchIds=['{first}']");
    }

    [Fact]
    public async Task FilletChamferAndDraft()
    {
        await Plate();
        await T("объём 3750 мм³", "draft faceIndices=[3] neutralPlane=XOY angle=45");
        // The fillet removes 3750 − 3715.664 = 34.336, which is (4 − π)·40 for a radius-2 round on
        // a 40 mm edge.
        await T("объём 3715.664 мм³", "fillet_edge radius=2 edgeIndices=[0]");
        // The edge is chosen by a point on it, here mid-height of a vertical 5 mm edge. A 1 mm
        // chamfer removes 0.5 · 1 · 1 · 5 = 2.5.
        await T("объём 3713.164 мм³", "chamfer_edge distance=1 x=40 y=20 z=2.5");
        await T("(1, 1, 1) нет ребра", "chamfer_edge distance=1 x=1 y=1 z=1");
    }

    [Fact]
    public async Task HoleThreadAndPatterns()
    {
        await Plate();
        // Ø10 through 5 mm: 4000 − π·5²·5 ≈ 4000 − 392.699 = 3607.301.
        string through = await T("объём 3607.301 мм³", "hole diameter=10 x=20 y=10 z=5 throughAll=true");
        // Thread is cosmetic, so the reply carries no mismatch note.
        Assert.DoesNotContain("Сверка", await T("Внутренняя резьба M12×1.75 длиной 5 мм по оси от (20, 10, 5) до (20, 10, 0)", "thread faceIndex=6"));
        await T("не цилиндрическая", "thread faceIndex=0");
        await T("не цилиндрическая", "thread x=25 y=10 z=100");
        await T("не лежит на плоской грани", "hole diameter=2 depth=2 x=300 y=10 z=5");
        // Several points give one hole each, with a handle per hole.
        Assert.Matches(@"точек\): op_\d+, op_\d+\.", await T("", "hole diameter=2 depth=2 points=[{'x':5,'y':5,'z':5},{'x':35,'y':5,'z':5}]"));
        // The two Ø2 × 2 holes took about 12.566; the linear copy of the through hole, 12 mm along
        // X, removes another 392.699, giving about 3202.035.
        await T("объём 3202.035 мм³", $"pattern kind=linear featureIds=['{Id(through)}'] axis=X count=2 step=12");
        // Mirroring the body in XOZ doubles the volume: 2 · 3202.035 ≈ 6404.071.
        await T("объём 6404.071 мм³", "pattern kind=mirror plane=XOZ");
    }

    [Fact]
    public async Task TreeEdits()
    {
        string sketch = await Plate(), hole = Id(await T("", "hole diameter=10 x=20 y=10 z=5 throughAll=true"));
        // op_99 is not a live handle, and the reply says so.
        await T("не живой хендл", $"feature_suppress ids=['{hole}','op_99']");
        // Suppressing the hole brings the volume back to the plain 4000.
        await T($"{hole} «Отверстие:1»: исключён из расчёта.\nПроверка построения: ошибок нет; тел: 1, объём 4000 мм³", $"feature_suppress id={hole}");
        await T("переименован в «Плита»", "feature_rename featureIndex=1 name=Плита");
        await T("Документ перестроен.", "rebuild");
        // Deleting the sketch also deletes the extrusion built on it, which was renamed above.
        await T("«Эскиз:1» (каскадом с ней: «Плита») удалена", "feature_delete featureIndex=0");
        // The sketch handle died with the sketch; the reply lists the handles still live, here
        // only the hole.
        Assert.Contains($"Живые хендлы: {hole}.", await T("не живой хендл", $"extrude sketchId={sketch} depth=1"));
        await T("«Отверстие:1» удалена из дерева.", $"feature_delete id={hole}");
    }

    [Fact]
    public void InputParsers()
    {
        // A JSON string becomes the expression with value 0, while numeric text becomes the value
        // itself.
        Assert.Equal(new ParameterInput(0, "L/2"), ParameterInputs.Parse(JsonDocument.Parse("\"L/2\"").RootElement, "depth", 0));
        Assert.Equal(new ParameterInput(2.5), ParameterInputs.Parse("2.5", "depth", 0));
        // A JSON number is not accepted as a handle, and string handles are trimmed.
        Assert.Throws<BuildHandleInputException>(() => BuildHandleInputs.Parse(JsonDocument.Parse("3").RootElement, "sketchId"));
        Assert.Equal("op_4", BuildHandleInputs.Parse(" op_4 ", "id"));
        // Enum words are matched case-insensitively, and subtract is accepted as Cut.
        Assert.Equal(ThinSide.Both, ThinSides.Parse("BOTH"));
        Assert.Equal(PrimitiveResult.Cut, Primitives.ParseResult("subtract"));
        Assert.Contains("не принимает plane", Assert.Throws<ArgumentException>(() => PatternKinds.Parse("linear", 1, "X", 2, 5, "XOY", false, false)).Message);
        Assert.Contains("требует featureIds", Assert.Throws<ArgumentException>(() => PatternKinds.Parse("circular", 0, "Z", 3, 120, null, true, false)).Message);
        Assert.Contains("несколькими", Assert.Throws<ArgumentException>(() => ExtrudeUntilFace.Validate(true, false, 2)).Message);
        // h = 10·√0.5 puts the line's ends on the 45° and 315° ends of the r 10 arc, so arc and
        // chord close exactly one region.
        double h = 10 * Math.Sqrt(0.5);
        Assert.Equal(1, SilhouetteMeasure.Measure([new("arc", [(0, 0)], 10, 45, 315), new("line", [(h, -h), (h, h)])], 0, null).Regions);
    }

    [Theory]
    [InlineData(null, null, 10, true, 10, 1.5)]
    [InlineData(null, null, 8.376, false, 10, 1.5)]
    [InlineData(null, 1.25, 8.7, false, 10, 1.25)]
    [InlineData(16.0, null, 3, true, 16, 2)]
    public void ThreadNominal(double? diameter, double? pitch, double face, bool outer, double nominal, double step) =>
        Assert.Equal((nominal, step), new ThreadRequest(diameter, pitch, null, false).Resolve(face, outer));
}
