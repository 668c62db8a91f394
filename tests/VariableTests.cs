/*
 * Tests variables and parameter links through the server, and input parsing and flag checks
 * directly. Each test gets its own server with a fresh part document, created in InitializeAsync
 * and disposed in DisposeAsync. Do turns alternating name and value arguments into a tool-argument
 * dictionary, and Set and Link wrap it for set_variable and link_parameter. Assertions read reply
 * text, so refused batches are checked by message.
 */
using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Tests;

/// <summary>
/// xUnit creates a new instance for each test, so every test starts from its own server and empty
/// part.
/// </summary>
public class VariableTests : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync, which runs before each test.
    /// </summary>
    private TestServer _s = null!;

    public async Task InitializeAsync()
    {
        _s = await TestServer.StartAsync();
        await Do("document_create", "type", "part");
    }

    public async Task DisposeAsync() => await _s.DisposeAsync();

    // Пары: имя, значение.
    private Task<string> Do(string tool, params object?[] a) =>
        _s.TextAsync(tool, Enumerable.Range(0, a.Length / 2).ToDictionary(i => (string)a[2 * i]!, i => a[2 * i + 1]));

    /// <summary>
    /// Passes only when the tool's reply contains part.
    /// </summary>
    private async Task Has(string part, string tool, params object?[] a) => Assert.Contains(part, await Do(tool, a));

    /// <summary>
    /// The anonymous object goes to the server as {name, expression}.
    /// </summary>
    private static object V(string name, string expression) => new { name, expression };

    /// <summary>
    /// The whole array is sent as one batch under the key "variables".
    /// </summary>
    private Task<string> Set(params object[] variables) => Do("set_variable", "variables", variables);

    private Task<string> Link(string feature, string parameter, string expression) =>
        Do("link_parameter", "links", new[] { new { feature, parameter, expression } });

    [Fact]
    public async Task SetVariableOrdersLeadersReportsAndRollsBack()
    {
        // b refers to a, which is defined after it, yet b is reported as 20. sin(pi/2)+max(1;2)
        // evaluates to 1+2=3.
        var text = await Set(V("b", "a*2"), new { name = "a", expression = "10", information = true },
            new { name = "c", expression = "sin(pi/2)+max(1;2)", external = true });
        Assert.StartsWith("Переменные созданы (3): b=20; a=10 [справочная]; c=3 [внешняя]. ⚠ Ничего не ведут (2): b, c — ", text);
        Assert.Contains("⚠ Функции (max, sin): радианы", text);
        // One bad expression rejects the whole batch, so a keeps 10.
        var failed = await Set(V("a", "5"), V("d", "zz+1"));
        Assert.Contains("Переменная 'd' = «zz+1» не принята: Нет переменной «zz». Пакет не применён", failed);
        Assert.Contains("Пакет не применён", await Set(V("a", "b")));
        // Sending b again reports it as changed with 20, which shows that neither refused batch
        // touched a.
        Assert.Contains("изменены (1): b=20", await Set(V("b", "a*2")));
    }

    [Fact]
    public async Task ListAndLinkParametersRebuildTheBlock()
    {
        await Has("нет узлов с параметрами", "list_parameters");
        await Set(V("width", "20"), V("spare", "1"));
        await Do("primitive", "kind", "block", "length", 10, "width", 4, "height", 5, "name", "Блок");
        var list = await Do("list_parameters", "feature", "Блок");
        Assert.StartsWith("[0] «Блок»: ", list);
        // The parameter whose value is 10 is the block length, and [..^5] strips the trailing " =
        // 10".
        var p = list.Split(": ")[1].Split(", ").First(p => p.EndsWith(" = 10"))[..^5];
        Assert.StartsWith($"Параметр связан: [0] «Блок»/«{p}» ← «width» = 20. Ничего не ведут (1): spare", await Link("0", p, "width"));
        await Set(V("width", "30"));
        await Has($"{p} = 30 ← «width»", "list_parameters", "feature", "0");
        // Once width becomes 30, the linked length rebuilds the block to 30 × 4 × 5.
        await Has("Габарит: 30.00 × 4.00 × 5.00 мм", "describe_model", "sections", "box");
        // A failed link leaves the earlier link to width in place.
        Assert.Contains("«nosuch*2» НЕ ПРИНЯТО, в модели осталось «width» = 30.", await Link("Блок", p, "nosuch*2"));
        await Has("хендл сессии построения", "list_parameters", "feature", "op_1");
        await Has("Узла «Нет» в дереве нет. Узлы: [0] «Блок».", "list_parameters", "feature", "Нет");
        Assert.Contains("Узла [3] нет", await Link("3", p, "1"));
        await Do("document_create", "type", "part");
        await Do("sketch_create", "plane", "XOY", "entities", new[] { new { type = "circle", points = new[] { new[] { 0, 0 } }, radius = 5 } });
        // A part with only a sketch has no parameters, and a blank feature name lists all nodes.
        await Has("Параметров операций нет: в дереве построения нет узлов с параметрами.", "list_parameters", "feature", " ");
    }

    [Fact]
    public async Task DeleteByNameAndUnusedWithCascade()
    {
        await Set(V("a", "1"), new { name = "b", expression = "a+1", note = "зазор" },
            new { name = "i", expression = "5", information = true }, new { name = "e", expression = "2", external = true });
        // a is refused because b uses it.
        await Has("входит в выражения", "delete_variable", "name", "a");
        // Deleting unused variables removes b and frees a, and the reply lists the expressions
        // needed to restore them.
        await Has("(1): b=«a+1» (зазор). Вернуть — set_variable с теми же выражениями. Освободились после удаления (1): a", "delete_variable", "unused", true);
        await Set(V("b", "a+1"));
        // With cascade, a, freed by removing b, is deleted in the same call.
        await Has("Удалено переменных (2): b=«a+1»; a=«1».", "delete_variable", "unused", true, "cascade", true);
        // i and e still exist here but are not reported as unused.
        await Has("Неиспользуемых переменных нет", "delete_variable", "unused", true);
        await Has("Переменная 'e' удалена.", "delete_variable", "name", "e");
        await Has("Выберите одно", "delete_variable", "name", "i", "unused", true);
        await Has("Переменной 'x' в модели нет", "delete_variable", "name", "x");
    }

    [Fact]
    public void InputsFlagsAndFunctions()
    {
        // Each batch fails for its own reason: it is empty, the name contains a dot, the
        // expression is blank, or a name repeats once trimmed.
        foreach (var (batch, error) in new (VariableInput[], string)[]
            { ([], "Пустой пакет"), ([new("a.b", "1")], "Недопустимое имя"), ([new("ш_2", " ")], "нет выражения"), ([new("a", "1"), new(" a", "2")], "дважды") })
            Assert.Contains(error, Assert.Throws<ArgumentException>(() => VariableInputs.Parse(batch, "v")).Message);
        // Name and expression are trimmed, and the note and flag are kept.
        Assert.Equal(new VariableSpec("_x1", "2*a", "н", true), VariableInputs.Parse([new(" _x1 ", " 2*a ", "н", true)], "v").Single());
        Assert.Throws<ArgumentException>(() => ParameterLinkInputs.Parse([new("0", null, "w")], "l"));
        // Feature and parameter are trimmed before duplicates are checked, so " 0"/"p " matches
        // "0"/"p".
        Assert.Contains("дважды", Assert.Throws<ArgumentException>(() => ParameterLinkInputs.Parse([new("0", "p", "w"), new(" 0", "p ", "1")], "l")).Message);
        Assert.Equal(new ParameterLinkInput("Б", "Д", "w*2"), ParameterLinkInputs.Parse([new(" Б", "Д ", " w*2")], "l").Single());

        VariableSpec[] specs = [new("a", "1", Information: true), new("b", "1", External: true), new("c", "1", Information: false), new("d", "1", External: false)];
        VariableResult[] applied = [new("a", 1, false, true, true, false), new("b", 1, false, false, true, false), new("c", 1, false, true, true, false)];
        // c asked for Information false, yet its result matches a's, and only c is reported.
        Assert.Equal(["c"], VariableFlagCheck.InformationNotApplied(specs, applied));
        // d has no applied result and is reported together with b.
        Assert.Equal(["b", "d"], VariableFlagCheck.ExternalNotApplied(specs, applied));

        // Only names directly before "(", with or without a space, count, each once in first-seen
        // order. "1.5e3 + x" yields nothing, which leaves the trailing "|".
        Assert.Equal("sin,cos|max,min|b_1|", string.Join("|", new[] { "sin(a) + cos (b)*sin(c)", "max(a;min(b;2))", "a*2 + b_1(", "1.5e3 + x" }
            .Select(e => string.Join(",", ExpressionNames.Functions(e)))));
    }
}
