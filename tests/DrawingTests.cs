/*
 * Covers the drawing tools on one fixture. A 40×20×10 block with a through hole Ø8 is saved, and a
 * drawing gets three standard views at scale 2. The tests then check view geometry and point
 * projection, title block filling, dimensions and moving them, annotations, sheets, section views
 * and image export. The last two tests call the parsers and input checks directly, with no server.
 * Views fills in the saved part's path for every drawing_create_standard_views call.
 */
using Kompas.Mcp.Core.Drawings;
using Kompas.Mcp.Core.Vision;
using Kompas.Mcp.Host.Tools;

namespace Kompas.Mcp.Tests;

public sealed class DrawingTests
{
    /// <summary>
    /// One temporary directory for the class holds the part file and the exported image.
    /// </summary>
    private static readonly string Dir = Directory.CreateTempSubdirectory("dwg").FullName;

    // Block 40×20×10 with a through hole Ø8 at (20, 10), saved; a drawing with front (1), top (2), left (3) at scale 2.
    private static async Task<TestServer> DrawingAsync()
    {
        var s = await TestServer.StartAsync();
        await s.TextAsync("document_create", new() { ["type"] = "part" });
        await s.TextAsync("primitive", new() { ["kind"] = "block", ["length"] = 40, ["width"] = 20, ["height"] = 10 });
        // The cylinder is subtracted at the block's centre, giving the hole whose circle and Ø8
        // dimension the tests look for.
        await s.TextAsync("primitive", new() { ["kind"] = "cylinder", ["x"] = 20, ["y"] = 10, ["diameter"] = 8, ["height"] = 10, ["result"] = "subtract" });
        await s.TextAsync("document_save", new() { ["path"] = Path.Combine(Dir, "p.m3d") });
        await s.TextAsync("document_create", new() { ["type"] = "drawing" });
        Assert.Contains("Создано 3 вида", await Views(s, new() { ["scale"] = 2 }));
        return s;
    }

    /// <summary>
    /// Views writes partFilePath into the caller's dictionary, so the dictionary passed in is
    /// changed.
    /// </summary>
    private static Task<string> Views(TestServer s, Dictionary<string, object?> a)
    {
        a["partFilePath"] = Path.Combine(Dir, "p.m3d");
        return s.TextAsync("drawing_create_standard_views", a);
    }

    [Fact]
    public async Task StandardViewsAndPassport()
    {
        await using var s = await DrawingAsync();
        // An empty views list with main orientation "top" still returns the view-to-model axis
        // mapping.
        Assert.Contains("Y вида = -Z модели", await Views(s, new() { ["views"] = Array.Empty<string>(), ["mainOrientation"] = "top" }));
        var all = await s.TextAsync("describe_drawing", new() { ["sections"] = "objects,view", ["kind"] = "circle", ["viewNumber"] = 1 });
        // The hole's circle is reported in view 1's own coordinates, with R4 from Ø8.
        Assert.Contains("circle[0]: центр (20, 10), R4", all);
        // Worked example: the sheet box is 80×40, which is the 40×20 outline at scale 2.
        Assert.Contains("на листе (100, 150)–(180, 190)", all);
        // The model point (20, 10, 10) lands at (20, −10) in view 2.
        Assert.Contains("(20, -10)", await s.TextAsync("drawing_project_point", new() { ["x"] = 20, ["y"] = 10, ["z"] = 10, ["viewNumber"] = 2 }));
    }

    [Fact]
    public async Task TitleBlock()
    {
        await using var s = await DrawingAsync();
        var r = await s.TextAsync("drawing_fill_title_block", new() { ["name"] = "Плита", ["designation"] = "АБВ.001" });
        // Only one of the two fields is stored; the stamp keeps «Деталь» in field 1 and the reply
        // says so.
        Assert.Contains("1 из 2", r);
        Assert.Contains("графа 1 — просили «Плита», в штампе «Деталь»", r);
        Assert.Contains("Обозначение (графа 2): «АБВ.001»", await s.TextAsync("describe_drawing", new() { ["sections"] = "title_block" }));
        // A call with no fields is refused.
        Assert.Contains("хотя бы одну", await s.TextAsync("drawing_fill_title_block"));
    }

    [Fact]
    public async Task Dimensions()
    {
        await using var s = await DrawingAsync();
        Task<string> Dim(Dictionary<string, object?> a) => s.TextAsync("drawing_add_dimension", a);
        // The points (0, 0) and (40, 5) give 40 mm, not the 40.3 mm slant length, so the value is
        // measured along X. The tolerance is checked by reading it back from the drawing.
        var lin = await Dim(new() { ["kind"] = "linear", ["x1"] = 0, ["y1"] = 0, ["x2"] = 40, ["y2"] = 5, ["x3"] = 20, ["y3"] = -10, ["tolerance"] = "+0.2/-0.1" });
        Assert.Contains("значение 40 мм", lin);
        Assert.Contains("прочитано обратно: +0.2/-0.1", lin);
        // The rays to (9, 0) and (0, 9) from the centre (0, 0) make 90°.
        Assert.Contains("90°", await Dim(new() { ["kind"] = "angular", ["xc"] = 0, ["yc"] = 0, ["x1"] = 9, ["y1"] = 0, ["x2"] = 0, ["y2"] = 9, ["x3"] = 5, ["y3"] = 5 }));
        // The circle with index 0 is the hole, so the diametral dimension is tied to it and shows
        // Ø8.
        Assert.Contains("Ø8 мм (ассоциативно", await Dim(new() { ["kind"] = "diametral", ["objectKind"] = "circle", ["objectIndex"] = 0 }));
        Assert.Contains("diametralDimension[0]: Ø8", await s.TextAsync("describe_drawing", new() { ["kind"] = "Dimension" }));
        // With only a radius and no object, the dimension is free.
        Assert.Contains("R7 мм (СВОБОДНЫЙ", await Dim(new() { ["kind"] = "radial", ["radius"] = 7 }));
        // The associative dimension is refused a move, while the free radial one is shifted by (5,
        // −2).
        Assert.Contains("не двигается", await Move(s, "diametralDimension", 0));
        Assert.Contains("сдвинут на (5, -2)", await Move(s, "radialDimension", 0));
    }

    private static Task<string> Move(TestServer s, string kind, int index) =>
        s.TextAsync("drawing_move_object", new() { ["kind"] = kind, ["index"] = index, ["dx"] = 5, ["dy"] = -2 });

    [Fact]
    public async Task Annotations()
    {
        await using var s = await DrawingAsync();
        Assert.Contains("в (5, 20): Ra 1.6", await s.TextAsync("drawing_add_rough", new() { ["x"] = 5, ["y"] = 20, ["value"] = "Ra 1.6" }));
        await s.TextAsync("drawing_add_rough", new() { ["x"] = 35, ["y"] = 20, ["value"] = "Ra 3.2" });
        // The unspecified-roughness target needs no position, only the value.
        Assert.Contains("Ra 6.3 (√)", await s.TextAsync("drawing_add_rough", new() { ["target"] = "unspecified", ["value"] = "Ra 6.3" }));
        Assert.Contains("в (0, -20)", await s.TextAsync("drawing_add_text", new() { ["x"] = 0, ["y"] = -20, ["text"] = "Надпись" }));
        Assert.Contains("полка в (50, 30): «2 отв.»", await s.TextAsync("drawing_add_leader", new() { ["x"] = 20, ["y"] = 14, ["textX"] = 50, ["textY"] = 30, ["text"] = "2 отв." }));
        Assert.Contains("осевая линия (-5, 10)–(45, 10)", await s.TextAsync("drawing_add_axis", new() { ["x1"] = -5, ["y1"] = 10, ["x2"] = 45, ["y2"] = 10 }));
        Assert.Contains("крестовина в (20, 10)", await s.TextAsync("drawing_add_axis", new() { ["x1"] = 20, ["y1"] = 10, ["kind"] = "center" }));
        // The requirements text splits into two items, one per numbered line.
        Assert.Contains("2 пункта", await s.TextAsync("drawing_set_technical_requirements", new() { ["text"] = "1. Кромки притупить.\n2. Покрытие Хим.Окс." }));
        var objects = await s.TextAsync("describe_drawing", new() { ["viewNumber"] = 1, ["kind"] = "centreMarker" });
        // The counts are per object kind in view 1, followed by the extent of the view's geometry.
        Assert.Contains("rough 2, text 1, leader 1, axis 1, centreMarker 1; габарит геометрии (0, 0)–(40, 20)", objects);
        Assert.Contains("centreMarker[0]: в (20, 10)", objects);
        // Deleting one of the two roughness marks leaves one.
        Assert.Contains("Rough на нём осталось 1", await s.TextAsync("drawing_delete", new() { ["target"] = "object", ["kind"] = "Rough", ["index"] = 0 }));
    }

    [Fact]
    public async Task SheetsViewsSectionsImage()
    {
        await using var s = await DrawingAsync();
        Assert.Contains("A3, 420×297 мм, альбомная", await s.TextAsync("drawing_set_sheet_format", new() { ["format"] = "A3", ["landscape"] = true }));
        // "user" takes an explicit width and height, and add = true makes a new sheet instead of
        // changing the current one.
        Assert.Contains("Добавлен лист 2", await s.TextAsync("drawing_set_sheet_format", new() { ["format"] = "user", ["width"] = 500, ["height"] = 300, ["add"] = true }));
        Assert.Contains("(120, 160)", await s.TextAsync("drawing_move_view", new() { ["x"] = 120, ["y"] = 160, ["viewNumber"] = 1 }));
        // The cut line at y = 10 crosses the block from x = −10 to x = 50, so it passes through
        // the hole and yields one hatch.
        Dictionary<string, object?> cut = new() { ["x1"] = -10, ["y1"] = 10, ["x2"] = 50, ["y2"] = 10, ["x"] = 300, ["y"] = 150, ["arrowSide"] = "right" };
        var section = await s.TextAsync("drawing_add_section_view", cut);
        Assert.Contains("штриховок 1", section);
        Assert.Contains("X вида = +X модели, Y вида = -Z модели", section);
        (cut["y1"], cut["y2"]) = (50, 50);
        Assert.Contains("не пересекает", await s.TextAsync("drawing_add_section_view", cut));
        // View 4 is the section added above, after views 1–3. View 0 is refused with a message
        // naming it.
        Assert.Contains("удалён", await s.TextAsync("drawing_delete", new() { ["target"] = "view", ["viewNumber"] = 4 }));
        Assert.Contains("Вид 0", await s.TextAsync("drawing_delete", new() { ["target"] = "view", ["viewNumber"] = 0 }));
        var png = Path.Combine(Dir, "sheet.png");
        Assert.Contains(png, await s.TextAsync("drawing_export_image", new() { ["path"] = png, ["resolution"] = 50 }));
        // Bytes 1–3 of a PNG file are the ASCII "PNG" of its signature.
        Assert.Equal("PNG"u8.ToArray(), File.ReadAllBytes(png)[1..4]);
    }

    [Fact]
    public void Parsers()
    {
        // A null list gives front, top and left, and an unknown word throws.
        Assert.Equal([ViewProjection.Front, ViewProjection.Top, ViewProjection.Left], ViewProjections.ParseList(null));
        Assert.Throws<ArgumentException>(() => ViewProjections.ParseList(["aside"]));
        Assert.Equal(RasterImageFormat.Tif, RasterImageFormats.Parse(" TIF"));
        // An empty sections string gives just "objects", and an unknown section throws.
        Assert.Equal(["objects"], DrawingSections.Parse(""));
        Assert.Throws<ArgumentException>(() => DrawingSections.Parse("view,stamp"));
        // Tolerances are normalised: spaces are dropped, a decimal comma becomes a dot, and an
        // empty string stays empty.
        foreach (var (t, text) in new[] { ("H7/g6", "H7/g6"), ("± 0,1", "±0.1"), ("+0.2/-0.1", "+0.2/-0.1"), ("0/-0.05", "0/-0.05"), ("", "") })
            Assert.Equal(text, DimensionTextOptions.Parse(t, null, null, null).Tolerance.ToString());
        Assert.Throws<ArgumentException>(() => DimensionTextOptions.Parse("около 0.1", "", "", ""));
        // Fields with a null value are dropped.
        Assert.Equal([(StampField.Name, "Вал")], StampFields.Collect([(StampField.Name, "Вал"), (StampField.Mass, null)]));
        // The blank line is not counted as an item.
        Assert.Equal("2 пункта", TechnicalRequirementsText.Describe("1. а\n\n2. б"));
    }

    [Fact]
    public void InputRules()
    {
        // A diametral dimension needs only objectKind and objectIndex, so all coordinates may be
        // null.
        DrawingTools.RequireDimensionInputs("diametral", null, null, null, null, null, null, null, null, null, "arc", 0);
        // The message names each missing argument, here xc and x3.
        var e = Assert.Throws<ArgumentException>(() => DrawingTools.RequireDimensionInputs("angular", 1, 1, 2, 2, null, 3, null, 0, null, "", -1));
        Assert.Contains("xc, x3", e.Message);
        Assert.Throws<ArgumentException>(() => DrawingTools.RequireDimensionInputs("radial", null, null, null, null, null, null, 0, 0, null, "", -1));
        // The return value tells a surface target (false) from an unspecified one (true).
        // Coordinates or a nonzero angle with unspecified, or the flag set to true with surface,
        // throw.
        Assert.False(DrawingTools.RequireRoughInputs("surface", 1, 2, 0, -1, null));
        Assert.True(DrawingTools.RequireRoughInputs(" Unspecified", null, null, 0, -1, false));
        Assert.Contains("x, angle", Assert.Throws<ArgumentException>(() => DrawingTools.RequireRoughInputs("unspecified", 1, null, 5, -1, null)).Message);
        Assert.Throws<ArgumentException>(() => DrawingTools.RequireRoughInputs("surface", 1, 2, 0, -1, true));
    }
}
