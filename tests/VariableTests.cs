using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Tests;

public class VariableTests
{
    private static async Task<TestServer> Part()
    {
        var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", new() { ["type"] = "part" });
        return server;
    }

    private static Dictionary<string, object?> Vars(params object[] variables) => new() { ["variables"] = variables };

    [Fact]
    public async Task SetVariableOrdersLeadersReportsAndRollsBack()
    {
        await using var server = await Part();
        var text = await server.TextAsync("set_variable", Vars(
            new { name = "b", expression = "a*2" }, new { name = "a", expression = "10", information = true },
            new { name = "c", expression = "sin(pi/2)+max(1;2)", external = true }));
        Assert.StartsWith("Переменные созданы (3): b=20; a=10 [справочная]; c=3 [внешняя]. ⚠ Ничего не ведут (2): b, c — ", text);
        Assert.Contains("⚠ Функции (max, sin): радианы", text);
        var failed = await server.TextAsync("set_variable", Vars(new { name = "a", expression = "5" }, new { name = "d", expression = "zz+1" }));
        Assert.Contains("Переменная 'd' = «zz+1» не принята: Нет переменной «zz».", failed);
        Assert.Contains("Пакет не применён", failed);
        Assert.Contains("b=20", await server.TextAsync("set_variable", Vars(new { name = "b", expression = "a*2" })));
        Assert.Contains("Переменной 'd' в модели нет", await server.TextAsync("delete_variable", new() { ["name"] = "d" }));
        Assert.Contains("Пакет не применён", await server.TextAsync("set_variable", Vars(new { name = "a", expression = "b" })));
        Assert.Contains("Недопустимое имя переменной '2x'", await server.TextAsync("set_variable", Vars(new { name = "2x", expression = "1" })));
    }

    [Fact]
    public async Task ListAndLinkParametersRebuildTheBlock()
    {
        await using var server = await Part();
        Assert.Equal("Параметров операций нет: дерево построения пусто.", await server.TextAsync("list_parameters"));
        await server.TextAsync("set_variable", Vars(new { name = "width", expression = "20" }, new { name = "spare", expression = "1" }));
        await server.TextAsync("primitive", new() { ["kind"] = "block", ["length"] = 10, ["width"] = 4, ["height"] = 5, ["name"] = "Блок" });
        var list = await server.TextAsync("list_parameters", new() { ["feature"] = "Блок" });
        Assert.StartsWith("[0] «Блок»: ", list);
        var parameter = list.Split(": ")[1].Split(", ").First(p => p.EndsWith(" = 10"))[..^5];
        var linked = await server.TextAsync("link_parameter", new() { ["links"] = new[] { new { feature = "0", parameter, expression = "width" } } });
        Assert.StartsWith($"Параметр связан: [0] «Блок»/«{parameter}» ← «width» = 20. Ничего не ведут (1): spare", linked);
        await server.TextAsync("set_variable", Vars(new { name = "width", expression = "30" }));
        Assert.Contains($"{parameter} = 30 ← «width»", await server.TextAsync("list_parameters", new() { ["feature"] = "0" }));
        Assert.Contains("Габарит: 30.00 × 4.00 × 5.00 мм", await server.TextAsync("describe_model", new() { ["sections"] = "box" }));
        var kept = await server.TextAsync("link_parameter", new() { ["links"] = new[] { new { feature = "Блок", parameter, expression = "nosuch*2" } } });
        Assert.Contains($"Параметр НЕ связан: [0] «Блок»/«{parameter}»: выражение «nosuch*2» НЕ ПРИНЯТО, в модели осталось «width» = 30.", kept);
        Assert.Contains("хендл сессии построения", await server.TextAsync("list_parameters", new() { ["feature"] = "op_1" }));
        Assert.Contains("Узла «Нет» в дереве нет. Узлы: [0] «Блок».", await server.TextAsync("list_parameters", new() { ["feature"] = "Нет" }));
        Assert.Contains("Узла [3] нет", await server.TextAsync("link_parameter", new() { ["links"] = new[] { new { feature = "3", parameter, expression = "1" } } }));
    }

    [Fact]
    public async Task DeleteByNameAndUnusedWithCascade()
    {
        await using var server = await Part();
        await server.TextAsync("set_variable", Vars(new { name = "a", expression = "1" }, new { name = "b", expression = "a+1", note = "зазор" },
            new { name = "i", expression = "5", information = true }, new { name = "e", expression = "2", external = true }));
        Assert.Contains("входит в выражения", await server.TextAsync("delete_variable", new() { ["name"] = "a" }));
        Assert.StartsWith("Удалено переменных (1): b=«a+1» (зазор). Вернуть — set_variable с теми же выражениями. Освободились после удаления (1): a",
            await server.TextAsync("delete_variable", new() { ["unused"] = true }));
        await server.TextAsync("set_variable", Vars(new { name = "b", expression = "a+1" }));
        Assert.StartsWith("Удалено переменных (2): b=«a+1»; a=«1».", await server.TextAsync("delete_variable", new() { ["unused"] = true, ["cascade"] = true }));
        Assert.Equal("Неиспользуемых переменных нет — паспорт чист.", await server.TextAsync("delete_variable", new() { ["unused"] = true }));
        Assert.StartsWith("Переменная 'e' удалена.", await server.TextAsync("delete_variable", new() { ["name"] = "e" }));
        Assert.Contains("Выберите одно", await server.TextAsync("delete_variable", new() { ["name"] = "i", ["unused"] = true }));
        Assert.Contains("Переменной 'x' в модели нет", await server.TextAsync("delete_variable", new() { ["name"] = "x" }));
    }

    [Theory]
    [InlineData("", "1", "Недопустимое имя")]
    [InlineData("ширина_2", " ", "нет выражения")]
    [InlineData("a.b", "1", "Недопустимое имя")]
    public void VariableInputsRefuseBadNamesAndEmptyExpressions(string name, string expression, string error)
    {
        Assert.Contains(error, Assert.Throws<ArgumentException>(() => VariableInputs.Parse([new(name, expression)], "v")).Message);
        Assert.Contains("дважды", Assert.Throws<ArgumentException>(() => VariableInputs.Parse([new("a", "1"), new(" a", "2")], "v")).Message);
        Assert.Throws<ArgumentException>(() => VariableInputs.Parse([], "v"));
        Assert.Equal(new VariableSpec("_x1", "2*a", "н", true), VariableInputs.Parse([new(" _x1 ", " 2*a ", "н", true)], "v").Single());
    }

    [Fact]
    public void LinkInputsNeedAllPartsOnce()
    {
        Assert.Throws<ArgumentException>(() => ParameterLinkInputs.Parse([new("0", null, "w")], "l"));
        Assert.Contains("дважды", Assert.Throws<ArgumentException>(() => ParameterLinkInputs.Parse([new("0", "p", "w"), new(" 0", "p ", "1")], "l")).Message);
        Assert.Equal(new ParameterLinkSpec("Блок", "Длина", "w*2"), ParameterLinkInputs.Parse([new(" Блок", "Длина ", " w*2")], "l").Single());
    }

    [Fact]
    public void FlagChecksListWhatDidNotStick()
    {
        VariableSpec[] specs = [new("a", "1", Information: true), new("b", "1", External: true), new("c", "1", Information: false), new("d", "1", External: false)];
        VariableResult[] applied = [new("a", 1, false, true, true, false), new("b", 1, false, false, true, false), new("c", 1, false, true, true, false)];
        Assert.Equal(["c"], VariableFlagCheck.NotApplied(specs, applied));
        Assert.Equal(["b", "d"], VariableFlagCheck.ExternalNotApplied(specs, applied));
    }

    [Theory]
    [InlineData("sin(a) + cos (b)*sin(c)", "sin,cos")]
    [InlineData("max(a;min(b;2))", "max,min")]
    [InlineData("a*2 + b_1(", "b_1")]
    [InlineData("1.5e3 + x", "")]
    public void FunctionsAreNamesBeforeParenthesis(string expression, string names) =>
        Assert.Equal(names, string.Join(",", ExpressionNames.Functions(expression)));
}
