/*
 * Exercises the sketch, text-measure and fragment tools end to end through an in-process server,
 * and calls the modeling helpers behind them directly. Test JSON is written with single quotes and
 * a RECT token, and every string that gets deserialized first passes through J, which expands the
 * token and restores double quotes. Server tests start from Part, which opens a part document, and
 * read replies as joined text, so refusals are checked by their message rather than by an
 * exception. The direct tests parse entities with SketchEntityInputs.Parse and feed them to
 * expression substitution, contour cleanup, silhouette measuring and dimension grouping.
 */
using System.Text.Json;
using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Tests;

public class SketchTests
{
    /// <summary>
    /// The RECT token is replaced first because its own text uses single quotes, which the second
    /// replace turns into double quotes. The rectangle runs from (0,0) to (10,2), and several
    /// assertions below depend on that 10×2 size.
    /// </summary>
    private static string J(string json) => json.Replace("RECT", "{'type':'rectangle','points':[[0,0],[10,2]]}").Replace('\'', '"');

    /// <summary>
    /// Returns single-quoted JSON for a line between two coordinate texts such as "0,0". It is only
    /// valid once it has gone through J, which happens inside A, D and Parse.
    /// </summary>
    private static string L(string a, string b) => $"{{'type':'line','points':[[{a}],[{b}]]}}";

    /// <summary>
    /// JsonSerializerOptions.Web matches property names case-insensitively and in camelCase. The
    /// null-forgiving operator assumes the test JSON is never the literal null.
    /// </summary>
    private static T D<T>(string json) => JsonSerializer.Deserialize<T>(J(json), JsonSerializerOptions.Web)!;

    private static Dictionary<string, object?> A(string json) => D<Dictionary<string, object?>>(json);

    /// <summary>
    /// The null is cast to string? to pick the Parse overload that takes a string as its second
    /// argument.
    /// </summary>
    private static IReadOnlyList<SketchEntity> P(IReadOnlyList<SketchEntityInput>? e) => SketchEntityInputs.Parse(e, (string?)null);

    private static IReadOnlyList<SketchEntity> Parse(string json) => P(D<SketchEntityInput[]>(json));

    /// <summary>
    /// The caller owns the returned server and disposes it with await using.
    /// </summary>
    private static async Task<TestServer> Part()
    {
        var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", A("{'type':'part'}"));
        return server;
    }

    [Fact]
    public async Task CreateDescribeUpdateSketch()
    {
        await using var s = await Part();
        Assert.StartsWith("Эскиз создан на плоскости XOY, добавлено примитивов: 1", await s.TextAsync("sketch_create", A("{'plane':'XOY','entities':[RECT]}")));
        Assert.Contains("(закрыт), примитивов 4 — line: 4. габарит X [0; 10], Y [0; 2]", await s.TextAsync("sketch_describe", A("{'sketchId':'sk_1'}")));
        // The update replaces the four rectangle lines with one circle of radius 5, giving a 10×10
        // extent. The diameter expression 4*2+2 evaluates to 10, which the reply echoes.
        var updated = await s.TextAsync("sketch_update", A("{'sketchId':'sk_1','entities':[{'type':'circle','points':[[5,5]],'radius':5}],'dimensions':[{'kind':'diameter','entity':0,'value':'4*2+2'}]}"));
        Assert.Matches("удалено объектов 4 .+ построено примитивов 1.+ 10.000×10.000", updated);
        Assert.Contains("Размеры: diameter [0] = 10.", updated);
    }

    [Fact]
    public async Task CreateOnAuxiliaryPlanesAndWithDimensions()
    {
        await using var s = await Part();
        // The offset expression 10/2 is evaluated to 5 and reported as linked.
        Assert.Contains("«Смещение» связан: 10/2 = 5.", await s.TextAsync("sketch_create", A("{'plane':'XOZ','offset':'10/2','entities':[RECT]}")));
        // Tilting XOY by 30° about X turns its normal (0,0,1) into (0, -sin 30°, cos 30°), which
        // is (0, -0.5, 0.866).
        Assert.Contains("Нормаль плоскости: (0, -0.5, 0.866)", await s.TextAsync("sketch_create", A("{'plane':'XOY','planeAngle':30,'planeAxis':'X'}")));
        // Three points at z=5 span a plane parallel to XOY, so its normal is (0,0,1). This is the
        // third sketch in the document, hence the handle sk_3.
        Assert.Contains("пустой. Хендл эскиза: sk_3. Нормаль плоскости: (0, 0, 1)",
            await s.TextAsync("sketch_create", A("{'planePoints':[{'x':0,'y':0,'z':5},{'x':1,'y':0,'z':5},{'x':0,'y':1,'z':5}]}")));
        Assert.EndsWith("Размеры: length [0] = 8; distance [0] = 0.", await s.TextAsync("sketch_create", A("{'plane':'YOZ','entities':[" + L("0,0", "8,0")
            + "],'dimensions':[{'kind':'length','entity':0,'value':8},{'kind':'distance','entity':0,'to':{'ref':'origin'},'value':0}]}")));
    }

    [Fact]
    public async Task MeasureTextThicknessAndFragments()
    {
        await using var s = await Part();
        Assert.Matches("^Надпись «ABCD»: габарит глифов 26.6×10 .+ячейки строки 28 мм. ⚠ Шрифт «NoSuchFont 123» не найден",
            await s.TextAsync("measure_text", A("{'text':'ABCD','height':10,'fontName':'NoSuchFont 123'}")));
        Assert.Matches("(?s)^Силуэт: областей 1, ширина штриха 2 мм, самое узкое место 2 .+0.9 → 1\n  1.1 → 0",
            await s.TextAsync("sketch_measure_thickness", A("{'entities':[RECT],'resolution':0.05}")));
        // The GUID folder makes the path unique to this run. The second fragment below appends
        // ".frw" so that it writes a separate file.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "a.frw");
        Dictionary<string, object?> F(string json) => new(A(json)) { ["path"] = path };
        Assert.Contains("Примитивов: 4, габарит содержимого 10×2 мм", await s.TextAsync("fragment_create", F("{'entities':[RECT]}")));
        Assert.Contains("Примитивов: 1", await s.TextAsync("fragment_create", new(A("{'entities':[{'type':'text','text':'A','height':5,'fontName':'NoSuchFont 123'}]}")) { ["path"] = path + ".frw" }));
        // The active document is still the part, so placement is refused until a fragment document
        // is created on the next line.
        Assert.Contains("не чертёж и не фрагмент", await s.TextAsync("fragment_place", F("{}")));
        await s.TextAsync("document_create", A("{'type':'fragment'}"));
        // Rotating the 10×2 rectangle by 90° about the origin maps x∈[0,10], y∈[0,2] to x∈[-2,0],
        // y∈[0,10]. Shifting by x=100 gives X [98; 100], as asserted.
        Assert.EndsWith("(explode). Состав документа: отрезков 4; габарит 2×10 мм, X [98; 100], Y [0; 10].",
            await s.TextAsync("fragment_place", F("{'x':100,'angle':90,'mode':'explode'}")));
        Assert.Contains("вставок фрагментов 1", await s.TextAsync("fragment_place", F("{'mode':'reference'}")));
    }

    [Theory]
    [InlineData("{'plane':'XOY','planeAngle':30,'planeAxis':'Z'}", "planeAxis=Z не лежит")]
    [InlineData("{'planePoints':[{'x':0,'y':0,'z':0},{'x':1,'y':1,'z':1},{'x':2,'y':2,'z':2}]}", "лежат на одной прямой")]
    [InlineData("{'plane':'XOY','faceIndex':0}", "несколько способов")]
    [InlineData("{'faceIndex':0,'planeAngle':30}", "planeAngle поворачивает")]
    [InlineData("{'plane':'XOY','minSegment':1,'entities':[{'type':'fillet','points':[[0,0]],'radius':1}]}", "fillet не работает")]
    [InlineData("{'plane':'XOY','minSegment':1,'entities':[{'type':'point','points':[[0,0]]}],'dimensions':[{'kind':'length','entity':0,'value':1}]}", "dimensions не работают")]
    [InlineData("{'plane':'XOY','entities':[{'type':'circle','points':[[0,0]],'radius':'nosuch*2'}]}", "«nosuch*2» не вычисляется")]
    [InlineData("{'plane':'XOY','entities':[{'type':'polyline','points':[[0,0],[1,0],[1,1]]},{'type':'fillet','points':[[1,0]],'radius':5}]}", "радиус 5 не помещается")]
    public async Task WrongCombinationsAreRefused(string json, string message)
    {
        await using var s = await Part();
        // Every case is refused, and the reason comes back as reply text.
        Assert.Contains(message, await s.TextAsync("sketch_create", A(json)));
    }

    [Fact]
    public void EntitiesExpressionsCleanupAndOpenContour()
    {
        var raw = new SketchEntityInput { Type = "circle", Points = [["w/2", 0.0]], Radius = "w" };
        Assert.Equal(["entities[0].points[0][0]", "entities[0].radius"], SketchEntityExpressions.Collect([raw], "entities").Select(f => f.Name));
        // The values are applied in the order Collect lists the fields: w/2 becomes 5 and w
        // becomes 10.
        var circle = P(SketchEntityExpressions.Substitute([raw], [5, 10]))[0];
        Assert.Equal(((5.0, 0.0), 10.0), (circle.Points[0], circle.Radius));
        // Entities that still hold unevaluated expressions cannot be parsed.
        Assert.Throws<ArgumentException>(() => P([raw]));
        // The middle line is 0.2 mm long, below minSegment 0.5, so it is dropped. Its neighbours
        // then meet at its midpoint (10, 0.1).
        var cleaned = ContourCleanup.Apply(Parse($"[{L("0,0", "10,0")},{L("10,0", "10,0.2")},{L("10,0.2", "0,10")}]"), 0.5);
        Assert.Equal([(10.0, 0.1), (10.0, 0.1)], [cleaned.Entities[0].Points[1], cleaned.Entities[1].Points[0]]);
        Assert.EndsWith("(minSegment=0.5 мм): выброшено примитивов 1 из 3.", cleaned.Describe());
        // The 0.1 mm segment from (5,0) to (5,0.1) is shorter than 1, so one of the four polyline
        // points is removed.
        Assert.Equal(3, ContourCleanup.Apply(Parse("[{'type':'polyline','points':[[0,0],[5,0],[5,0.1],[5,5]]}]"), 1).Entities[0].Points.Count);
        Assert.Contains("не замкнут", Assert.Throws<ArgumentException>(() => SilhouetteMeasure.Measure(Parse($"[{L("0,0", "10,0")}]"), 0, null)).Message);
    }

    [Fact]
    public void DimensionsParseGroupAndAnchor()
    {
        var entities = Parse($"[{L("0,0", "10,0")},{L("10,0", "10,5")},{{'type':'circle','points':[[30,0]],'radius':2}}]");
        // The two lines share (10,0) and form one group, while the circle, which touches neither,
        // forms its own group.
        Assert.Equal([[0, 1], [2]], SketchDimensions.Groups(entities).Select(g => g.ToArray()));
        // The kind "Length" is accepted despite its capital letter. The radius value may be an
        // expression name such as r.
        var dims = SketchDimensions.Parse([new() { Kind = "Length", Entity = 0, Value = 10 }, new() { Kind = "radius", Entity = 2, Value = "r" }], entities);
        var fixes = SketchDimensions.EntitiesToFix(entities, SketchDimensions.Groups(entities), dims);
        // With a length on entity 0 and a radius on entity 2, only entity 1 is expected to need
        // anchoring.
        Assert.Equal([1], fixes.Select(f => f.Entity));
        Assert.Contains("примитивы [1]", SketchDimensions.DescribeAnchoring(fixes, false));
        // The inputs refused, in order: a radius on a line, an entity index past the end, a
        // distance without a target, a missing value, and an angle to the origin.
        foreach (var bad in new[] { "{'kind':'radius','entity':0,'value':1}", "{'kind':'length','entity':5,'value':1}", "{'kind':'distance','entity':0,'value':1}",
            "{'kind':'length','entity':0}", "{'kind':'angle','entity':0,'to':{'ref':'origin'},'value':1}" })
            Assert.Throws<ArgumentException>(() => SketchDimensions.Parse([D<SketchDimensionInput>(bad)], entities));
    }
}
