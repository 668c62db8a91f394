using Kompas.Mcp.Core.Documents;

namespace Kompas.Mcp.Tests;

public class DocumentTests
{
    private static readonly string Dir = Path.Combine(Path.GetTempPath(), "kompas-mcp-doc-tests", Guid.NewGuid().ToString("N"));

    private static Dictionary<string, object?> Part(string? name = null) => new() { ["type"] = "part", ["name"] = name };

    [Fact]
    public async Task CreateMakesEachTypeActiveAndRefusesUnknown()
    {
        await using var server = await TestServer.StartAsync();
        Assert.Equal("Создан документ типа Part: наименование «Вал», обозначение «АБВГ.001».",
            await server.TextAsync("document_create", new() { ["type"] = "part", ["name"] = "Вал", ["marking"] = "АБВГ.001" }));
        Assert.Equal("Создан документ типа Assembly: наименование «Сборка».", await server.TextAsync("document_create", new() { ["type"] = " Assembly" }));
        foreach (var type in new[] { "drawing", "fragment", "specification", "text" })
            Assert.Equal($"Создан документ типа {DocumentTypes.Parse(type)}.", await server.TextAsync("document_create", new() { ["type"] = type }));
        Assert.Contains("part | assembly | drawing | fragment | specification | text", await server.TextAsync("document_create", new() { ["type"] = "sheet" }));
        Assert.Contains("только у детали и сборки", await server.TextAsync("document_create", new() { ["type"] = "drawing", ["name"] = "Л" }));
        var list = await server.TextAsync("document_list");
        Assert.StartsWith("Открытых документов: 6\n  [0] Text: без имени (не сохранён) [активный] [изменён]\n", list);
        Assert.Contains("  [5] Part: без имени (не сохранён) [изменён]", list);
        Assert.EndsWith("Активный — Text: без имени (не сохранён, есть несохранённые изменения (флаг ведёт КОМПАС и поднимает его даже при возврате активности с другого документа — работа могла и не пропасть; document_save для уже сохранённого дёшев)).", list);
    }

    [Fact]
    public async Task SaveWritesFileAndRefusesNewWithoutPathAndForeignPath()
    {
        await using var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", Part());
        Assert.Contains("передайте path", await server.TextAsync("document_save"));
        var path = Path.Combine(Dir, "save", "Вал");
        Assert.Equal($"Сохранено: {path}.m3d", await server.TextAsync("document_save", new() { ["path"] = path }));
        Assert.True(File.Exists(path + ".m3d"));
        Assert.Equal("Документ сохранён.", await server.TextAsync("document_save"));
        Assert.Contains("не подходит документу типа Part: нужно .m3d", await server.TextAsync("document_save", new() { ["path"] = path + ".cdw" }));
        await server.TextAsync("document_create", Part());
        Assert.Contains("открыт в КОМПАС другим документом", await server.TextAsync("document_save", new() { ["path"] = path + ".m3d" }));
    }

    [Fact]
    public async Task SavedPartOpensAgainByPathAndIndex()
    {
        await using var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", Part("Корпус"));
        await server.TextAsync("set_part_info", new() { ["marking"] = "К.01", ["material"] = "PLA", ["density"] = 1.24 });
        await server.TextAsync("set_variable", new() { ["variables"] = new[] { new { name = "w", expression = "20" } } });
        await server.TextAsync("primitive", new() { ["kind"] = "block", ["length"] = "w", ["width"] = 5, ["height"] = 5 });
        var path = Path.Combine(Dir, "Корпус.m3d");
        await server.TextAsync("document_save", new() { ["path"] = path });
        Assert.Equal("Документ закрыт.", await server.TextAsync("document_close"));
        Assert.Equal("Открыт документ: Корпус.m3d (Part).", await server.TextAsync("document_open", new() { ["path"] = path, ["readOnly"] = true }));
        var list = await server.TextAsync("document_list");
        Assert.Contains($"  [0] Part: Корпус.m3d ({path}) [активный] [только чтение]", list);
        Assert.Contains("сохранён без изменений, ТОЛЬКО ЧТЕНИЕ).\nМатериал: «PLA», плотность 1.240 г/см³.", list);
        Assert.Contains("← «w»", await server.TextAsync("list_parameters"));
        Assert.Contains("Переменные изменены (1): w=20", await server.TextAsync("set_variable", new() { ["variables"] = new[] { new { name = "w", expression = "20" } } }));
        Assert.Contains("отказался закрыть", await server.TextAsync("document_close", new() { ["save"] = true }));

        await server.TextAsync("document_create", new() { ["type"] = "drawing" });
        Assert.Equal($"Активен [1] Part: Корпус.m3d ({path}). Хендлы прежнего документа сброшены.", await server.TextAsync("document_open", new() { ["index"] = 1 }));
        Assert.EndsWith("Он уже был активным — сессия построения не тронута.", await server.TextAsync("document_open", new() { ["index"] = 1 }));
        Assert.Contains("Документа [7] нет", await server.TextAsync("document_open", new() { ["index"] = 7 }));
        Assert.Contains("Файл не найден", await server.TextAsync("document_open", new() { ["path"] = path + ".x" }));
        Assert.Contains("ровно одно", await server.TextAsync("document_open"));
        Assert.Contains("ровно одно", await server.TextAsync("document_open", new() { ["path"] = path, ["index"] = 0 }));
        Assert.Contains("readOnly только с path", await server.TextAsync("document_open", new() { ["index"] = 0, ["readOnly"] = true }));
    }

    [Fact]
    public async Task CloseActiveOrAll()
    {
        await using var server = await TestServer.StartAsync();
        Assert.Equal("Открытых документов нет.", await server.TextAsync("document_list"));
        await server.TextAsync("document_create", Part());
        await server.TextAsync("document_create", new() { ["type"] = "fragment" });
        Assert.Contains("сначала document_save(path)", await server.TextAsync("document_close", new() { ["save"] = true }));
        Assert.Equal("Документ закрыт.", await server.TextAsync("document_close"));
        Assert.Contains("[0] Part: без имени (не сохранён) [активный]", await server.TextAsync("document_list"));
        await server.TextAsync("document_create", new() { ["type"] = "text" });
        Assert.Equal("Закрыто документов: 2 (без сохранения).", await server.TextAsync("document_close", new() { ["all"] = true }));
        Assert.Equal("Открытых документов нет.", await server.TextAsync("document_list"));
    }

    [Fact]
    public async Task PartInfoStartsAsSteelAndReadsBackChanges()
    {
        await using var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", Part("Втулка"));
        Assert.EndsWith("Материал: «Сталь», плотность 7.860 г/см³.", await server.TextAsync("document_list"));
        Assert.Equal("Деталь: наименование «Втулка», обозначение «В.02».", await server.TextAsync("set_part_info", new() { ["marking"] = "В.02" }));
        Assert.Equal("Деталь: наименование «Ось», обозначение «В.02»; материал «Сталь 45», плотность 7.850 г/см³.",
            await server.TextAsync("set_part_info", new() { ["name"] = "Ось", ["material"] = "Сталь 45", ["density"] = 7.85 }));
        await server.TextAsync("document_create", new() { ["type"] = "drawing" });
        Assert.Contains("не деталь и не сборка", await server.TextAsync("set_part_info", new() { ["name"] = "Х" }));
    }

    [Theory]
    [InlineData(" PART ", DocumentType.Part)]
    [InlineData("specification", DocumentType.Specification)]
    [InlineData("Text", DocumentType.Text)]
    public void TypeParsesWords(string word, DocumentType type) => Assert.Equal(type, DocumentTypes.Parse(word));

    [Theory]
    [InlineData(null, null, null, null, "Нечего менять")]
    [InlineData(null, null, "PLA", null, "вместе с плотностью")]
    [InlineData(null, null, null, 1.2, "вместе с плотностью")]
    [InlineData(null, null, " ", 1.2, "Пустое название")]
    [InlineData(null, null, "PLA", 1240.0, "не кг/м³")]
    [InlineData("Вал", null, null, null, null)]
    [InlineData(null, "", "ABS", 1.04, null)]
    public void PartInfoInputChecksPairsAndDensity(string? name, string? marking, string? material, double? density, string? error)
    {
        var thrown = Record.Exception(() => PartInfoInput.Validate(name, marking, material, density));
        if (error is null) Assert.Null(thrown);
        else Assert.Contains(error, Assert.IsType<ArgumentException>(thrown).Message);
        Assert.Throws<ArgumentException>(() => DocumentTypes.Parse("sheet"));
    }
}
