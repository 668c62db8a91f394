/*
 * Checks model and drawing exchange. A 10×20×30 mm block is exported to STEP and STL, and those
 * files are imported back. A hand-written DXF is imported into a fragment, and model_preview is
 * called with and without the MCP Apps extension declared by the client. The last two tests call
 * the format parsers and the loss-report helpers directly. Block starts a server and builds the
 * block part; the options argument lets a test declare client capabilities. Every exported or
 * generated file goes into the one temporary directory Dir.
 */
using System.Text.Json.Nodes;
using Kompas.Mcp.Core.Appearance;
using Kompas.Mcp.Core.Conversion;
using Kompas.Mcp.Host.Preview;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Tests;

public class ConversionTests
{
    private static readonly string Dir = Directory.CreateTempSubdirectory("kompas-exchange-").FullName;

    private static async Task<TestServer> Block(McpClientOptions? options = null)
    {
        var server = await TestServer.StartAsync(clientOptions: options);
        await server.TextAsync("document_create", new() { ["type"] = "part" });
        await server.TextAsync("primitive", new() { ["kind"] = "block", ["length"] = 10, ["width"] = 20, ["height"] = 30 });
        return server;
    }

    [Fact]
    public async Task ExportedStepAndStlImportBack()
    {
        await using var server = await Block();
        // The "out" subfolder does not exist before this call, so the export has to create it for
        // the first assertion to hold.
        string step = Path.Combine(Dir, "out", "b.step"), stl = Path.Combine(Dir, "b.stl");
        var exported = await server.TextAsync("export_model", new() { ["path"] = step });
        Assert.Contains("Экспортировано в STEP AP214: " + step, exported);
        Assert.Contains("цвета в файле: #A8B4C0", exported);
        // Worked example: the volume is 10·20·30 = 6000 mm³.
        Assert.Contains("Состав: тел 1, габарит 10.0×20.0×30.0 мм, объём 6000.0 мм³.", exported);
        // AP203 has no place for the model colour, so the reply lists it as lost.
        Assert.Contains("STEP AP203 не несёт: цвет модели #A8B4C0", await server.TextAsync("export_model", new() { ["path"] = step, ["format"] = "ap203" }));
        // Worked example: a binary STL is an 80-byte header, a 4-byte triangle count and 50 bytes
        // per triangle. A box has 12 triangles, so 84 + 12·50 = 684 bytes, shown as 0.7 KB.
        Assert.Contains("STL, двоичный: " + stl + ", 0.7 КБ, треугольников 12, 684 байт", await server.TextAsync("export_model", new() { ["path"] = stl }));
        Assert.Contains("треугольников 12", await server.TextAsync("export_model", new() { ["path"] = stl, ["binary"] = false }));
        // Exporting embodiment "0" ends by saying the base embodiment is still current.
        Assert.EndsWith("Текущим осталось «базовое».", await server.TextAsync("export_model", new() { ["path"] = stl, ["embodiment"] = "0" }));

        // The STEP file written above is read back into a new part, which must keep the 6000 mm³
        // volume.
        var imported = await server.TextAsync("import_model", new() { ["path"] = step, ["type"] = "part" });
        Assert.StartsWith("STEP импортирован в документ типа Part", imported);
        Assert.Contains("объём 6000.0 мм³", imported);
        string saved = Path.Combine(Dir, "imported.m3d");
        await server.TextAsync("document_save", new() { ["path"] = saved });
        Assert.Contains("Открыт документ", await server.TextAsync("document_open", new() { ["path"] = saved }));
        // STL carries only a mesh, yet the reported size and volume still match the block.
        var mesh = await server.TextAsync("import_model", new() { ["path"] = stl });
        Assert.Contains("пришёл сеткой треугольников", mesh);
        Assert.Contains("габарит 10.0×20.0×30.0 мм, объём 6000.0 мм³", mesh);
        // With createComponentFiles set, the converter writes two files next to the STEP source,
        // one of them b_1.m3d.
        var side = await server.TextAsync("import_model", new() { ["path"] = step, ["createComponentFiles"] = true });
        Assert.Contains("Конвертер записал рядом с исходником файлов: 2 — ", side);
        Assert.Contains("b_1.m3d", side);
        Assert.Contains("можно закрыть без потерь", side);
        Assert.Contains("Состав: компонентов 1, тел 1", side);
        // Forcing the IGES reader on a STEP file gives a "not read" reply.
        Assert.Contains("не прочитал", await server.TextAsync("import_model", new() { ["path"] = step, ["format"] = "iges" }));
    }

    [Fact]
    public async Task DxfImportsIntoFragmentAndEmptyResultIsRefused()
    {
        await using var server = await TestServer.StartAsync();
        string dxf = Path.Combine(Dir, "p.dxf"), dwg = Path.Combine(Dir, "p.dwg");
        // A minimal ASCII DXF: group code 0 starts an entity, 10/20 give the first point, 11/21
        // the line end, 40 the radius or text height, 50/51 the arc angles, 70 = 1 a closed
        // polyline and 1 the text. Worked example: one LINE plus three segments of the closed
        // polyline makes 4 segments. The extent runs from x 0 to the line end at 100 and from y 0
        // to the arc top at 40, giving 100×40.
        File.WriteAllText(dxf, string.Join("\n", "0", "SECTION", "2", "ENTITIES", "0", "LINE", "10", "0", "20", "0", "11", "100", "21", "0",
            "0", "CIRCLE", "10", "50", "20", "25", "40", "10", "0", "ARC", "10", "0", "20", "0", "40", "40", "50", "0", "51", "90",
            "0", "LWPOLYLINE", "70", "1", "10", "0", "20", "0", "10", "10", "20", "0", "10", "0", "20", "10", "0", "POINT", "10", "5", "20", "5",
            "0", "TEXT", "10", "1", "20", "1", "40", "3.5", "1", "Плита", "0", "ENDSEC", "0", "EOF"));
        // The .dwg holds only a short text string, not a drawing, so the import produces nothing
        // and is refused.
        File.WriteAllText(dwg, "AC1027");
        var text = await server.TextAsync("import_drawing", new() { ["path"] = dxf, ["open"] = false });
        // Without outputPath, the fragment is written next to the source with a .frw extension,
        // and open = false closes it afterwards.
        Assert.StartsWith($"DXF импортирован: {Path.ChangeExtension(dxf, ".frw")}. Документ закрыт", text);
        Assert.Contains("Состав: отрезки 4, окружности 1, дуги 1, точки 1, тексты 1; габарит 100.0×40.0 мм.", text);
        // The reply is lowered first so the match ignores case.
        Assert.Contains("документ открыт и активен", (await server.TextAsync("import_drawing", new() { ["path"] = dxf, ["outputPath"] = Path.Combine(Dir, "p.cdw") })).ToLowerInvariant());
        Assert.Contains("пустой результат", await server.TextAsync("import_drawing", new() { ["path"] = dwg }));
    }

    [Fact]
    public async Task PreviewSendsMeshesOnlyToMcpAppsClients()
    {
        // Declaring the MCP Apps extension id with an empty JSON object in the client capabilities
        // is enough to turn mesh delivery on.
        var apps = new McpClientOptions { Capabilities = new() { Extensions = new Dictionary<string, object> { [McpApps.ExtensionId] = new JsonObject() } } };
        // A server with no document open refuses the preview even for an Apps client.
        await using (var fresh = await TestServer.StartAsync(clientOptions: apps))
            Assert.Contains("не подключён", await fresh.TextAsync("model_preview"));
        await using var server = await Block(apps);
        // An empty assembly is added after the block part. The test expects docs[0] to report that
        // it has no bodies and docs[1] to carry the block's mesh.
        await server.TextAsync("document_create", new() { ["type"] = "assembly" });
        var result = await server.CallAsync("model_preview");
        var docs = result.Meta![PreviewTools.MeshesMetaKey]!.AsArray();
        Assert.Equal("в документе ещё нет тел", (string?)docs[0]!["error"]);
        Assert.Equal(12, (int)docs[1]!["triangles"]!);
        // Worked example: 12 triangles × 3 vertices × 3 coordinates × 4 bytes = 432 bytes of
        // decoded positions.
        Assert.Equal(12 * 3 * 3 * 4, Convert.FromBase64String((string)docs[1]!["groups"]![0]!["positions"]!).Length);
        // The preview page resource must contain the tool-result notification name.
        var page = await server.Client.ReadResourceAsync(PreviewResources.Uri);
        Assert.Contains("ui/notifications/tool-result", ((TextResourceContents)page.Contents[0]).Text);
        // A client that did not declare the extension is refused with a text naming it.
        await using var plain = await Block();
        Assert.Contains("не объявил расширение MCP Apps", await plain.TextAsync("model_preview"));
    }

    [Fact]
    public void FormatsParseByWordOrExtension()
    {
        // "auto" picks the format from the file extension and ignores its case. An explicit word
        // wins over the extension, and .igs has no export format.
        Assert.Equal(ModelExportFormat.Ap214, ModelExportFormats.Parse("auto", "a.STP"));
        Assert.Equal(ModelExportFormat.Ap242, ModelExportFormats.Parse(" AP242 ", "a.stl"));
        Assert.Throws<ArgumentException>(() => ModelExportFormats.Parse("auto", "a.igs"));
        Assert.Equal(ModelImportFormat.Xt, ModelImportFormats.Parse("auto", "a.x_t"));
        Assert.Equal(ModelImportFormat.Creo, ModelImportFormats.Parse("creo", "a.prt"));
        // An empty word with an ambiguous .prt extension throws, and the message lists the
        // candidate formats.
        Assert.Contains("nx | creo | solidedge", Assert.Throws<ArgumentException>(() => ModelImportFormats.Parse("", "a.prt")).Message);
        Assert.Equal(DrawingExchangeFormat.Dwg, DrawingExchangeFormats.Parse("auto", "a.DWG"));
        Assert.Throws<ArgumentException>(() => DrawingExchangeFormats.Parse("pdf", "a.dxf"));
    }

    [Fact]
    public void ExchangeTextsSayWhatIsLost()
    {
        // The appearance holds a model colour, transparency 0.5, one body with its own colour, and
        // HasCutouts true.
        var look = new ModelAppearance("#A8B4C0", 0.5, [new("Тело:2", "#FF0000", 0)], false, true);
        // STL drops all four properties, so the text lists each of them and the count of bodies
        // with their own colour.
        Assert.Equal("⚠ STL не несёт: цвет модели #A8B4C0, свои цвета тел (1), прозрачность, вырезы — в файл это не попало.",
            ModelExchangeText.AppearanceLoss(look, ModelExportFormat.Stl));
        // Once HasCutouts is false, AP242 loses nothing and the text is empty.
        Assert.Equal("", ModelExchangeText.AppearanceLoss(look with { HasCutouts = false }, ModelExportFormat.Ap242));
        Assert.Contains("прозрачность", ModelExchangeText.AppearanceLoss(look, ModelExportFormat.Ap203));
        var step = Path.Combine(Dir, "c.step");
        // Worked example: both entries describe the same colour, written differently. 1 → FF, 0.5
        // → 80, 0 → 00, so #FF8000 is listed once.
        File.WriteAllText(step, "#1=COLOUR_RGB('',1.,0.5,0.);\n#2=COLOUR_RGB('x',1,0.5,0);");
        Assert.Equal(", цвета в файле: #FF8000", ModelExchangeText.MeshFacts(step, ModelExportFormat.Ap214));
        // For a file that does not exist the result is an empty string.
        Assert.Equal("", ModelExchangeText.MeshFacts(Path.Combine(Dir, "none.stl"), ModelExportFormat.Stl));
        // The helpers take two flags and the side files the converter wrote. With no side files,
        // no switch note is produced.
        SideFiles none = new([]), one = new(["/d/a_1.m3d"]);
        Assert.Equal("", ModelExchangeText.ComponentSwitchNote(false, true, none));
        Assert.Contains("не сохранена", ModelExchangeText.ComponentSwitchNote(false, true, one));
        Assert.Contains(".m3d записано 1 из 3", ModelExchangeText.MissingComponentFiles(true, one, 3));
        Assert.Equal("", ModelExchangeText.MissingComponentFiles(false, none, 3));
    }
}
