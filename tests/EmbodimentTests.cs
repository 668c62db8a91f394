/*
 * Covers the embodiment tool for adding, switching, renaming and deleting. It also checks that
 * each embodiment keeps its own variable values, and that a component instance inside an assembly
 * can be switched. PartAsync builds a part marked ПРОБА.001 whose block length is bound to the
 * variable L = 200, so the reported size shows which embodiment's L is in effect. Args builds the
 * action plus extra arguments. The last test calls EmbodimentTarget directly.
 */
using Kompas.Mcp.Core.Embodiments;

namespace Kompas.Mcp.Tests;

public sealed class EmbodimentTests
{
    /// <summary>
    /// Extra pairs are written after "action", and a repeated key overwrites the earlier value.
    /// </summary>
    private static Dictionary<string, object?> Args(string action, params (string Key, object? Value)[] more)
    {
        Dictionary<string, object?> args = new() { ["action"] = action };
        foreach (var (k, v) in more) args[k] = v;
        return args;
    }

    private static async Task<TestServer> PartAsync()
    {
        var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", new() { ["type"] = "part", ["marking"] = "ПРОБА.001" });
        await server.TextAsync("set_variable", new() { ["variables"] = new[] { new { name = "L", expression = "200" } } });
        // The length is the variable's name, not a number, so later changes to L resize the block.
        await server.TextAsync("primitive", new() { ["kind"] = "block", ["length"] = "L", ["width"] = 50, ["height"] = 10 });
        return server;
    }

    [Fact]
    public async Task AddSwitchesAndKeepsOwnValues()
    {
        await using var server = await PartAsync();
        // Adding makes the new embodiment current, so the next variable change applies to it.
        var added = await server.TextAsync("embodiment", Args("add", ("number", "01")));
        Assert.Contains("Создано: «01», индекс 1 (зависимое). Оно стало ТЕКУЩИМ", added);
        Assert.Contains("[0] «ПРОБА.001», [1] «01»", added);
        // L = 600 is set while «01» is current. Switching back shows the base still at 200, and
        // «01» shows 600.
        await server.TextAsync("set_variable", new() { ["variables"] = new[] { new { name = "L", expression = "600" } } });
        var back = await server.TextAsync("embodiment", Args("set", ("target", "ПРОБА.001")));
        Assert.Contains("Текущее исполнение: «ПРОБА.001» (было «01»), габарит 200.0×50.0×10.0 мм", back);
        // The target can be the full designation, and naming the one already current changes
        // nothing.
        Assert.Contains("габарит 600.0×50.0×10.0 мм", await server.TextAsync("embodiment", Args("set", ("target", "ПРОБА.001-01"))));
        Assert.Contains("и так текущее — ничего не менялось", await server.TextAsync("embodiment", Args("set", ("target", "1"))));
        // A variant has no number, and the mirror one is created with depended = false. The table
        // marks the last one added, [3], as current.
        Assert.Contains("[2] вариант «С ребром»", await server.TextAsync("embodiment", Args("add", ("kind", "variant"), ("number", "С ребром"), ("parent", "0"))));
        Assert.Contains("(зеркальное)", await server.TextAsync("embodiment", Args("add", ("kind", "mirror"), ("number", "02"), ("depended", false))));
        var table = await server.TextAsync("describe_model", new() { ["sections"] = "embodiments" });
        Assert.Contains("[1] ПРОБА.001-01, габарит 600.00 × 50.00 × 10.00 мм", table);
        Assert.Contains("[0] ПРОБА.001, габарит 200.00 × 50.00 × 10.00 мм", table);
        Assert.Contains("[3] ПРОБА.001-02 (текущее), габарит", table);
        // With [1] current and an empty parent, the new embodiment gets [1]'s L = 600.
        await server.TextAsync("embodiment", Args("set", ("target", "1")));
        await server.TextAsync("embodiment", Args("add", ("number", "03"), ("parent", "")));
        Assert.Contains("[4] ПРОБА.001-03 (текущее), габарит 600.00", await server.TextAsync("describe_model", new() { ["sections"] = "embodiments" }));
    }

    [Fact]
    public async Task SetSwitchesAnAssemblyInstance()
    {
        await using var server = await PartAsync();
        await server.TextAsync("embodiment", Args("add", ("number", "01")));
        await server.TextAsync("set_variable", new() { ["variables"] = new[] { new { name = "L", expression = "600" } } });
        var path = Path.Combine(Directory.CreateTempSubdirectory("emb").FullName, "п.m3d");
        await server.TextAsync("document_save", new() { ["path"] = path });
        await server.TextAsync("document_create", new() { ["type"] = "assembly" });
        // Inserted without an embodiment, the component carries the base marking; with "01" it
        // carries ПРОБА.001-01.
        Assert.Contains("обозначение «ПРОБА.001»", await server.TextAsync("assembly_add_component", new() { ["filePath"] = path }));
        Assert.Contains("обозначение «ПРОБА.001-01»", await server.TextAsync("assembly_add_component", new() { ["filePath"] = path, ["embodiment"] = "01" }));
        // Only component [1] switches back to the base, so its size returns to 200.
        Assert.Contains("Текущее исполнение компонента [1]: «ПРОБА.001» (было «01»), габарит 200.0×50.0×10.0 мм. Соседние",
            await server.TextAsync("embodiment", Args("set", ("target", "0"), ("component", 1))));
    }

    [Fact]
    public async Task DeleteAndRename()
    {
        await using var server = await PartAsync();
        await server.TextAsync("embodiment", Args("add", ("number", "01")));
        await server.TextAsync("embodiment", Args("add", ("kind", "variant"), ("number", "В")));
        Assert.Contains("Исполнение [1] теперь «05» (полное обозначение «ПРОБА.001-05»)", await server.TextAsync("embodiment", Args("rename", ("target", "01"), ("number", "05"))));
        // A variant has no number, so it cannot be renamed.
        Assert.Contains("вариант: номера у него нет", await server.TextAsync("embodiment", Args("rename", ("target", "2"), ("number", "7"))));
        Assert.Contains("Не указан новый номер", await server.TextAsync("embodiment", Args("rename", ("target", "1"))));
        Assert.Contains("Базовое исполнение «ПРОБА.001» не удаляется", await server.TextAsync("embodiment", Args("delete", ("target", "0"))));
        // Deleting the current variant makes «05» current.
        var deleted = await server.TextAsync("embodiment", Args("delete", ("target", "В")));
        Assert.Contains("Удалено: вариант «В». Текущим стало «05»", deleted);
        Assert.Contains("Исполнения: [0] «ПРОБА.001», [1] «05».", deleted);
        // An empty target means the current embodiment, here [1].
        Assert.Contains("Исполнение [1] теперь «06»", await server.TextAsync("embodiment", Args("rename", ("target", ""), ("number", "06"))));
    }

    [Fact]
    public async Task WrongRequestsAreRefused()
    {
        await using var server = await PartAsync();
        Assert.Contains("Неизвестная операция 'swap'", await server.TextAsync("embodiment", Args("swap")));
        Assert.Contains("component применим только к action=set", await server.TextAsync("embodiment", Args("add", ("number", "01"), ("component", 0))));
        // A new part has only the base, so target "1" matches nothing and the reply lists what
        // exists.
        Assert.Contains("не найдено или неоднозначно. Исполнения: [0] «ПРОБА.001».", await server.TextAsync("embodiment", Args("set", ("target", "1"))));
        Assert.Contains("component — только у сборки", await server.TextAsync("embodiment", Args("set", ("target", "1"), ("component", 0))));
        Assert.Contains("Не указан number", await server.TextAsync("embodiment", Args("add")));
        Assert.Contains("Неизвестный вид 'copy'", await server.TextAsync("embodiment", Args("add", ("kind", "copy"), ("number", "1"))));
    }

    [Fact]
    public void ResolveChecksMarkingAndNumberBeforeIndex()
    {
        // The list has a base with an empty number, a numbered embodiment, and a variant whose
        // number and marking are both «Лёгкий».
        EmbodimentInfo[] all = [new(0, "", "А.1", EmbodimentKind.Embodiment), new(1, "2", "А.1-2", EmbodimentKind.Embodiment), new(2, "Лёгкий", "Лёгкий", EmbodimentKind.Variant)];
        // Markings are matched after trimming and without regard to case.
        Assert.Equal(0, EmbodimentTarget.Resolve(all, " а.1 ").Index);
        Assert.Equal(1, EmbodimentTarget.Resolve(all, "А.1-2").Index);
        // "2" matches the number of [1] before being tried as index 2, which would be the variant.
        Assert.Equal(1, EmbodimentTarget.Resolve(all, "2").Index);
        Assert.Equal(2, EmbodimentTarget.Resolve(all, "лёгкий").Index);
        // With no match, the message lists every embodiment, marking variants by kind.
        Assert.Contains("Исполнения: [0] «А.1», [1] «2», [2] вариант «Лёгкий».", Assert.Throws<ArgumentException>(() => EmbodimentTarget.Resolve(all, "9")).Message);
        // An embodiment with empty number and marking is labelled «базовое».
        Assert.Equal("«базовое»", EmbodimentTarget.Label(new(0, "", "", EmbodimentKind.Embodiment)));
    }
}
