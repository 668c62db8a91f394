/*
 * MCP tools for the model's variables and operation parameters: they create or change variables in
 * batches, list and link operation parameters, and delete variables one at a time or in sweeps of
 * unused ones. Each tool method first connects the session and then hands the work to
 * VariableService or FeatureParameterService. It builds a Russian text reply from the returned
 * results and appends warnings to it. The set, link and delete replies then go through
 * AutoValidation.AnnotateAsync, while list_parameters returns its text directly. The public static
 * formatters work on plain result lists and need no session.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Startup;
using Kompas.Mcp.Core.Validation;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>MCP-инструменты переменных и параметров операций; работа на объекте 3D-модели.</summary>
[McpServerToolType]
public sealed class VariableTools(KompasSession session, VariableService variableService, FeatureParameterService featureParameterService, AutoValidation autoValidation)
{
    /// <summary>
    /// Threshold for FormatRemoved: up to five removed variables are listed with expressions and
    /// notes, and six or more are listed by name only.
    /// </summary>
    public const int RemovedWithExpressions = 5;

    private readonly KompasSession _session = session;
    private readonly VariableService _variableService = variableService;
    private readonly FeatureParameterService _featureParameterService = featureParameterService;
    private readonly AutoValidation _autoValidation = autoValidation;

    [McpServerTool(Name = "set_variable", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description("Создать или изменить переменные модели пакетом (одно перестроение, откат целиком; ведущие — раньше ведомых). expression — число или формула («width*2+5», разделитель — точка). information=true — справочная константа, вычистка её не трогает. Ответ — значения и пометка переменных, которые ничего не ведут: форму двигают только связанные параметры — help(topic=\"variables\").")]
    public async Task<string> SetVariable(
        [Description("Переменные: список объектов {name, expression, note, external, information}")]
        VariableInput[] variables)
    {
        // Every tool connects before anything else, so even an input error is raised only after
        // the connection attempt.
        await _session.ConnectAsync();

        var specs = VariableInputs.Parse(variables, nameof(variables));
        // The whole batch goes to the service in one call, and the returned list reflects the
        // model's actual state, which the flag checks below compare with what was requested.
        var applied = await _variableService.SetOrCreateVariablesAsync(specs);
        var message = FormatApplied(applied);

        // Две молчаливые потери: пакет из одного несуществующего узла раньше давал пустой
        // ответ, а признак, снятый перестроением, — чистый «ок».
        var rejected = VariableFlagCheck.InformationNotApplied(specs, applied);
        // A non-empty list means the caller asked for information=true on these names but the
        // applied result lacks it.
        if (rejected.Count > 0)
            message += $" ⚠ Признак information НЕ применён ({rejected.Count}): {string.Join(", ", rejected)} — "
                     + "КОМПАС его не принял; в списке выше видно фактическое состояние.";

        var externalRejected = VariableFlagCheck.ExternalNotApplied(specs, applied);
        if (externalRejected.Count > 0)
            message += $" ⚠ Признак external НЕ применён ({externalRejected.Count}): {string.Join(", ", externalRejected)} — КОМПАС его не принял.";

        // Функции в выражениях КОМПАС считает в радианах, аргументы разделяет «;»,
        // а непонятую запись молча считает нулём — об этом предупреждает ответ.
        var functions = specs.SelectMany(s => ExpressionNames.Functions(s.Expression)).Distinct(StringComparer.Ordinal).OrderBy(n => n, StringComparer.Ordinal).ToList();
        // Function names are gathered from every expression, deduplicated and sorted ordinally, so
        // "sin" used in two variables is listed once and the order is stable.
        if (functions.Count > 0)
            message += $" ⚠ Функции ({string.Join(", ", functions)}): радианы, аргументы через «;», непонятую запись КОМПАС молча считает нулём.";

        // The finished message, with all warnings appended, is passed on for annotation as one
        // string.
        return await _autoValidation.AnnotateAsync(message);
    }

    /// <summary>Одна строка на переменную: значения и признаки «создана / информационная / без привязок».</summary>
    public static string FormatApplied(IReadOnlyList<VariableResult> applied)
    {
        // G10 under invariant culture gives up to ten significant digits with a dot separator:
        // 12.5 prints as "12.5", and 1/3 prints as "0.3333333333".
        var lines = applied.Select(r => Inv($"{r.Name}={r.Value:G10}")
                                      + (r.External ? " [внешняя]" : "")
                                      + (r.Information ? " [справочная]" : "")).ToList();
        var created = applied.Count(r => r.Created);
        // If all are created the word is "созданы", and if none are it is "изменены". In a mixed
        // case, 3 applied with 1 created gives "создано 1, изменено 2". An empty list matches the
        // first branch and reads "созданы (0)".
        var word = created == applied.Count ? "созданы" : created == 0 ? "изменены" : $"создано {created}, изменено {applied.Count - created}";
        var message = $"Переменные {word} ({lines.Count}): {string.Join("; ", lines)}.";

        // Признак «ничего не ведет»: set_variable заводит справочный размер из
        // ТЗ, операция остаётся без него, эскиз строит вызывающий своими
        // числами, а геометрия не двигается. Переменными такой модель быть перестаёт.
        var unused = applied.Where(r => r.Unused).Select(r => r.Name).ToList();
        // Unused comes from the service's result, and the warning names each such variable and the
        // three ways out.
        if (unused.Count > 0)
            message += $" ⚠ Ничего не ведут ({unused.Count}): {string.Join(", ", unused)} — геометрия не изменилась; "
                     + "свяжите (link_parameter), пометьте information=true или удалите.";
        return message;
    }

    [McpServerTool(Name = "list_parameters", ReadOnly = true, OpenWorld = false)]
    [Description("Параметры операций дерева («Расстояние 1», «Радиус», «Линейный размер»…) с значением и выражением — имена для link_parameter; у тёзок внутреннее имя (v15) в скобках — help(topic=\"variables\").")]
    public async Task<string> ListParameters(
        [Description("Узел дерева: имя или индекс («2»); пусто — все")]
        string? feature = null)
    {
        await _session.ConnectAsync();
        // A blank or whitespace-only argument is normalised to null, which means list every node.
        feature = string.IsNullOrWhiteSpace(feature) ? null : feature;

        // list_parameters принимает узел, а не сессию построения 3D-эскиза: хендл отвергается
        // явно, иначе он упал бы в проверку «узел не найден».
        if (feature is not null && BuildHandles.TryParse(feature, out _))
            throw new ArgumentException($"«{feature}» — это хендл сессии построения, а здесь адресуется узел ДЕРЕВА ПОСТРОЕНИЯ: его имя («Рельеф букв OldMan») или индекс («2») из describe_model(sections=tree) либо list_parameters. Дерево принадлежит модели, а не сессии, поэтому хендлы там не действуют.", nameof(feature));

        var all = await _featureParameterService.ListParametersAsync(feature);
        // The empty reply differs by whether a node was named, so a missing node and a node
        // without parameters both end up here when the service returns nothing.
        if (all.Count == 0)
            return feature is null ? "Параметров операций нет: в дереве построения нет узлов с параметрами." : $"У операции «{feature}» параметров нет.";

        // Группа по операции: имя параметра повторяется у разных операций
        // («Расстояние 1» у «Вырез прямоугольника» и «Якорный контур»),
        // и плоский список не отличает одно от другого. Внутреннее имя v15 показывается
        // только у тёзок в группе.
        var lines = all.GroupBy(p => (p.FeatureIndex, p.FeatureName))
                       .Select(g => $"[{g.Key.FeatureIndex}] «{g.Key.FeatureName}»: " + string.Join(", ", FormatGroup(g.ToList())));
        // GroupBy keeps the order in which each (index, name) pair first appears, so operations
        // come out in the service's order, one line per operation.
        return string.Join("\n", lines);
    }

    /// <summary>Одна строка группы: у повторяющихся имён внутреннее имя v15 в скобках.</summary>
    public static IEnumerable<string> FormatGroup(IReadOnlyList<FeatureParameterInfo> group)
    {
        // Namesakes are parameter names occurring more than once within this one group. With two
        // "Расстояние 1" entries, both get their internal name, and unique names stay bare.
        var namesakes = group.GroupBy(p => p.Parameter).Where(g => g.Count() > 1).Select(g => g.Key).ToHashSet();
        // An empty VariableName suppresses the parentheses even for a namesake, so no "()" is ever
        // printed.
        return group.Select(p => Format(p, namesakes.Contains(p.Parameter) && p.VariableName.Length > 0));
    }

    private static string Format(FeatureParameterInfo p, bool withName)
    {
        var label = withName ? $"{p.Parameter} ({p.VariableName})" : p.Parameter;
        // The arrow and expression are appended only when an expression exists, and otherwise just
        // the value is shown. Both forms use invariant G formatting.
        return p.Expression.Length > 0 ? Inv($"{label} = {p.Value:G} ← «{p.Expression}»") : Inv($"{label} = {p.Value:G}");
    }

    /// <summary>
    /// Wraps FormattableString.Invariant so every interpolated number uses a dot regardless of the
    /// server's culture.
    /// </summary>
    private static string Inv(FormattableString fs) => FormattableString.Invariant(fs);

    [McpServerTool(Name = "link_parameter", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description("Связать параметры операций с переменными пакетом (одно перестроение, откат целиком): feature — индекс узла («4») или имя; parameter — имя из list_parameters; expression — переменная, формула или число. Ответ — новые значения и переменные, которые ничего не ведут — help(topic=\"variables\").")]
    public async Task<string> LinkParameter(
        [Description("Список {feature, parameter, expression}")]
        ParameterLinkInput[] links)
    {
        await _session.ConnectAsync();

        var specs = ParameterLinkInputs.Parse(links, nameof(links));

        // The service returns one result per link plus the names of variables that still drive
        // nothing after the whole batch.
        var (results, unusedVariables) = await _featureParameterService.LinkParametersAsync(specs);
        // For a rejected link the reply shows both the requested expression and the Actual one
        // left in the model, so the caller sees what KOMPAS kept.
        var lines = results.Select(r => r.Applied
            ? Inv($"[{r.FeatureIndex}] «{r.FeatureName}»/«{r.Parameter}» ← «{r.Actual}» = {r.Value:G}")
            : Inv($"[{r.FeatureIndex}] «{r.FeatureName}»/«{r.Parameter}»: выражение «{r.Expression}» НЕ ПРИНЯТО, в модели осталось «{r.Actual}» = {r.Value:G}")).ToList();
        var failed = results.Count(r => !r.Applied);
        // A single link gets singular wording. Otherwise the count shows successes out of the
        // total, so 3 links with 1 failure give "(2 из 3)".
        var message = lines.Count == 1
            ? failed == 0 ? $"Параметр связан: {lines.Single()}." : $"Параметр НЕ связан: {lines.Single()}."
            : $"Параметров связано ({lines.Count - failed} из {lines.Count}): {string.Join("; ", lines)}.";
        if (failed > 0)
            message += " КОМПАС молча заменяет выражение, которого не понял, прежним значением — проверьте синтаксис (только + − * / ( ) и имена переменных) и что переменная существует.";

        // Признак «ничего не ведет»: связали
        // скетч и высоту, а операция ведёт фиксированный размер; геометрия стоит, паспорт чист.
        if (unusedVariables.Count > 0)
            message += $" Ничего не ведут ({unusedVariables.Count}): {string.Join(", ", unusedVariables)} — "
                     + "свяжите или удалите (delete_variable).";
        return await _autoValidation.AnnotateAsync(message);
    }

    [McpServerTool(Name = "delete_variable", ReadOnly = false, Destructive = true, OpenWorld = false)]
    [Description("Удалить переменную по имени либо (unused=true) все, что ничего не ведут, кроме external и information. Под вычистку попадёт несвязанный и не помеченный справочным размер из ТЗ — help(topic=\"variables\").")]
    public async Task<string> DeleteVariable(
        [Description("Имя переменной (не вместе с unused)")] string? name = null,
        [Description("Удалить все, что ничего не ведут")]
        bool? unused = null,
        [Description("С unused: повторять, пока освобождаются новые")]
        bool cascade = false)
    {
        await _session.ConnectAsync();

        // Only an explicit true starts the sweep, and null or false fall through to deletion by
        // name.
        if (unused == true)
        {
            if (!string.IsNullOrWhiteSpace(name))
                throw new ArgumentException($"Задано и имя '{name}', и unused=true. Выберите одно: точечное удаление или вычистка неиспользуемых.", nameof(name));
            var removed = new List<VariableSpec>();
            // Left holds the names reported by the latest successful pass. It stays empty if the
            // first pass deletes nothing.
            var left = (IReadOnlyList<string>)Array.Empty<string>();
            var failure = "";
            do
            {
                // The exception filter lets a failure on the first pass propagate unchanged. A
                // failure on a later pass becomes a note, because earlier passes are already
                // applied.
                try
                {
                    var (pass, remaining) = await _variableService.DeleteUnusedVariablesAsync();
                    // A pass that deletes nothing ends the loop and keeps left from the previous
                    // pass.
                    if (pass.Count == 0)
                        break;
                    removed.AddRange(pass);
                    // Without cascade the loop runs exactly once, and with it the loop repeats
                    // while the last pass reported remaining names.
                    left = remaining;
                }
                catch (Exception ex) when (removed.Count > 0)
                {
                    // Каждый проход сам по себе законченная вычистка: удалённое
                    // предыдущими проходами в модели остаётся, отказ следующего лишь отмечается.
                    failure = $" Следующий проход каскада отказал: {ToolErrorText.Describe("delete_variable", ex)} — удалённое выше применено.";
                    break;
                }
            } while (cascade && left.Count > 0);

            if (removed.Count == 0)
                return "Неиспользуемых переменных нет — паспорт чист.";
            // With cascade, leftovers mean the loop stopped early, so only the failure note
            // (possibly empty) is added. Without cascade, leftovers produce the hint to repeat.
            // With no leftovers, only the failure note applies.
            var chain = left.Count > 0 && cascade ? failure
                      : left.Count > 0 ? $" Освободились после удаления ({left.Count}): {string.Join(", ", left)} — повторите вызов или задайте cascade=true, если они тоже не нужны."
                      : failure;
            return await _autoValidation.AnnotateAsync(FormatRemoved(removed) + chain);
        }

        // Reached with unused null or false, and a name is then required.
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Укажите имя переменной или unused=true.", nameof(name));

        // Deletion by name is a single call with no cascade and no listing of freed variables.
        await _variableService.DeleteVariableAsync(name);
        return await _autoValidation.AnnotateAsync($"Переменная '{name}' удалена.");
    }

    /// <summary>Отчёт об удалённом: при небольшом числе переменных — с выражениями и
    /// примечаниями, чтобы их можно было вернуть через set_variable.</summary>
    public static string FormatRemoved(IReadOnlyList<VariableSpec> removed)
    {
        // Past the threshold only names are listed, without expressions or the restore hint.
        if (removed.Count > RemovedWithExpressions)
            return $"Удалено переменных ({removed.Count}): {string.Join(", ", removed.Select(r => r.Name))}.";
        // A note is appended in parentheses only when it is not blank, so each part can be pasted
        // back into set_variable.
        var parts = removed.Select(r => $"{r.Name}=«{r.Expression}»" + (string.IsNullOrWhiteSpace(r.Note) ? "" : $" ({r.Note})"));
        return $"Удалено переменных ({removed.Count}): {string.Join("; ", parts)}. Вернуть — set_variable с теми же выражениями.";
    }
}
