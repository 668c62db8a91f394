/*
 * Covers the document lifecycle tools: creating each type, setting part name, marking and
 * material, listing, the rules for saving, opening and closing, and the pure validators. Through
 * IAsyncLifetime, each test gets its own TestServer, started in InitializeAsync and disposed in
 * DisposeAsync. Do builds tool arguments from alternating name/value pairs, and Has asserts that
 * the reply contains a fragment.
 */
using Kompas.Mcp.Core.Documents;

namespace Kompas.Mcp.Tests;

public class DocumentTests : IAsyncLifetime
{
    private TestServer _s = null!;

    public async Task InitializeAsync() => _s = await TestServer.StartAsync();

    public async Task DisposeAsync() => await _s.DisposeAsync();

    // Пары: имя, значение.
    private Task<string> Do(string tool, params object?[] a) =>
        _s.TextAsync(tool, Enumerable.Range(0, a.Length / 2).ToDictionary(i => (string)a[2 * i]!, i => a[2 * i + 1]));

    private async Task Has(string part, string tool, params object?[] a) => Assert.Contains(part, await Do(tool, a));

    [Fact]
    public async Task CreateEachTypeListAndPartInfo()
    {
        await Has("Создан документ типа Part: наименование «Вал», обозначение «АБВГ.001».", "document_create", "type", "part", "name", "Вал", "marking", "АБВГ.001");
        // A new part starts with the material Сталь at density 7.86, before any set_part_info
        // call.
        await Has("Материал: «Сталь», плотность 7.860 г/см³.", "document_list");
        // Only the name, material and density change here; the marking from creation stays.
        await Has("«Ось», обозначение «АБВГ.001»; материал «Сталь 45», плотность 7.850 г/см³.", "set_part_info", "name", "Ось", "material", "Сталь 45", "density", 7.85);
        await Has("«Ось», обозначение «В.02».", "set_part_info", "marking", "В.02");
        // The leading space and capital in " Assembly" check that the type word is trimmed and
        // read case-insensitively.
        foreach (var type in new[] { " Assembly", "drawing", "fragment", "specification", "text" })
            Assert.StartsWith($"Создан документ типа {DocumentTypes.Parse(type)}", await Do("document_create", "type", type));
        await Has("part | assembly | drawing", "document_create", "type", "sheet");
        // Name and marking are accepted only for parts and assemblies.
        await Has("только у детали и сборки", "document_create", "type", "drawing", "name", "Л");
        await Has("не деталь и не сборка", "set_part_info", "name", "Х");
        var list = await Do("document_list");
        // Six documents are open. The test expects the most recently created one, the text, at [0]
        // and active, and the first part at [5].
        Assert.StartsWith("Открытых документов: 6\n  [0] Text: без имени (не сохранён) [активный] [изменён]\n", list);
        Assert.Contains("  [5] Part: без имени (не сохранён) [изменён]", list);
        Assert.Contains("Активный — Text", list);
    }

    [Fact]
    public async Task SaveOpenClose()
    {
        // A fresh GUID folder keeps runs apart. The path has no extension, so the save adds .m3d.
        var path = Path.Combine(Path.GetTempPath(), "kompas-mcp-tests", Guid.NewGuid().ToString("N"), "Корпус");
        await Do("document_create", "type", "part", "name", "Корпус");
        // Closing with save is refused while the document has no path yet.
        await Has("сначала document_save(path)", "document_close", "save", true);
        await Has("передайте path", "document_save");
        await Do("set_part_info", "marking", "К.01", "material", "PLA", "density", 1.24);
        await Do("set_variable", "variables", new[] { new { name = "w", expression = "20" } });
        await Do("primitive", "kind", "block", "length", "w", "width", 5, "height", 5);
        await Has("нужно .m3d", "document_save", "path", path + ".cdw");
        await Has($"Сохранено: {path}.m3d", "document_save", "path", path);
        path += ".m3d";
        await Has("Документ сохранён.", "document_save");
        await Do("document_create", "type", "part");
        // Saving to a path that another open document already uses is refused.
        await Has("другим документом", "document_save", "path", path);
        await Has("Закрыто документов: 2 (без сохранения).", "document_close", "all", true);

        // Opening read-only is reported in the list and later blocks closing with save.
        await Has("Открыт документ: Корпус.m3d (Part).", "document_open", "path", path, "readOnly", true);
        var list = await Do("document_list");
        Assert.Contains($"  [0] Part: Корпус.m3d ({path}) [активный] [только чтение]", list);
        Assert.Contains("«PLA», плотность 1.240", list);
        await Has("← «w»", "list_parameters");
        await Has("изменены (1): w=20", "set_variable", "variables", new[] { new { name = "w", expression = "20" } });
        await Has("отказался закрыть", "document_close", "save", true);
        await Do("document_create", "type", "drawing");
        // The drawing created just before takes [0], pushing the part to [1]. Switching to it
        // resets the handles of the previous document, while repeating the switch reports the
        // build session unchanged.
        await Has($"Активен [1] Part: Корпус.m3d ({path}). Хендлы прежнего документа сброшены.", "document_open", "index", 1);
        Assert.EndsWith("сессия построения не тронута.", await Do("document_open", "index", 1));
        await Has("Документа [7] нет", "document_open", "index", 7);
        await Has("Файл не найден", "document_open", "path", path + ".x");
        // Exactly one of path or index is required, and readOnly is accepted only with path.
        await Has("ровно одно", "document_open");
        await Has("ровно одно", "document_open", "path", path, "index", 0);
        await Has("readOnly только с path", "document_open", "index", 0, "readOnly", true);
        await Has("Документ закрыт.", "document_close");
    }

    [Fact]
    public void TypesParseAndPartInfoChecks()
    {
        Assert.Equal(DocumentType.Part, DocumentTypes.Parse(" PART "));
        // Each row gives material and density with the expected error. A bare material or a bare
        // density is rejected, and 1240 is refused as a value in kg/m³.
        foreach (var (m, d, error) in new (string?, double?, string)[]
            { (null, null, "Нечего менять"), ("PLA", null, "вместе с плотностью"), (null, 1.2, "вместе с плотностью"), (" ", 1.2, "Пустое название"), ("PLA", 1240, "не кг/м³") })
            Assert.Contains(error, Assert.Throws<ArgumentException>(() => PartInfoInput.Validate(null, null, m, d)).Message);
        // Valid inputs return without throwing: a name alone, or an empty marking together with a
        // material and its density.
        PartInfoInput.Validate("Вал", null, null, null);
        PartInfoInput.Validate(null, "", "ABS", 1.04);
    }
}
