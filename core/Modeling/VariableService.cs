/*
 * Reads and changes variables of the active part inside the KOMPAS session.
 * SetOrCreateVariablesAsync applies a batch in dependency order with one rebuild and restores the
 * earlier state on failure. DeleteVariableAsync removes one variable that no expression mentions.
 * DeleteUnusedVariablesAsync removes unreferenced variables that are neither information nor
 * external. References come from names found in the expressions of the part's variables and of
 * every feature's variables.
 */
using System.Runtime.InteropServices;
using Kompas.Mcp.Core.Documents;
using KompasAPI7;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Переменные активной модели.</summary>
public sealed class VariableService(KompasSession session)
{
    /// <summary>Пакет одним перестроением, при отказе откат целиком.</summary>
    public Task<IReadOnlyList<VariableResult>> SetOrCreateVariablesAsync(IReadOnlyList<VariableSpec> specs) => session.RunAsync(app =>
    {
        var part = ActiveModel.Part(app);
        // Snapshot of the four fields of each existing variable by name. It drives rollback and
        // the Created flag.
        var before = part.Variables.ToDictionary(v => v.Name, v => (v.Expression, v.Note, v.External, v.Information));
        List<IVariable7> created = [];
        // Tracks the spec being applied so a COM failure can be reported against it.
        VariableSpec? at = null;
        try
        {
            // Dependencies within the batch come first, so a variable created here exists before
            // another expression names it.
            foreach (var s in Leading(specs))
            {
                at = s;
                var v = part.Variables.FirstOrDefault(x => x.Name == s.Name);
                if (v is null)
                    created.Add(v = part.AddVariable(s.Name, 0, s.Note ?? ""));
                v.Expression = s.Expression;
                (v.Note, v.External, v.Information) = (s.Note ?? v.Note, s.External ?? v.External, s.Information ?? v.Information);
            }
            // A failed rebuild is turned into InvalidOperationException so it goes through the
            // rollback.
            if (!part.RebuildModel())
                throw new InvalidOperationException("Модель не перестроилась: переменные замкнуты в круг или выражение не вычисляется.");
        }
        catch (Exception ex) when (ex is InvalidOperationException or COMException)
        {
            // Only variables that existed before are restored. Those created in this batch are
            // deleted, then the model is rebuilt again.
            foreach (var v in part.Variables.Where(v => before.ContainsKey(v.Name)))
                (v.Expression, v.Note, v.External, v.Information) = before[v.Name];
            created.ForEach(v => v.Delete());
            part.RebuildModel();
            // A COM failure is attributed to the last spec reached.
            var why = ex is COMException ? $"Переменная '{at!.Name}' = «{at.Expression}» не принята: {ex.Message}" : ex.Message;
            throw new InvalidOperationException($"{why} Пакет не применён: переменные возвращены как были.", ex);
        }
        // Computed after the rebuild. Results follow the input order, not the dependency order.
        var unused = Unused(part).Select(v => v.Name).ToHashSet();
        return (IReadOnlyList<VariableResult>)[.. specs.Select(s => part.Variables.First(v => v.Name == s.Name)).Select(v =>
            new VariableResult(v.Name, v.Value, v.External, v.Information, !before.ContainsKey(v.Name), unused.Contains(v.Name)))];
    });

    public Task DeleteVariableAsync(string name) => session.RunAsync(app =>
    {
        var part = ActiveModel.Part(app);
        name = name.Trim();
        // The name is trimmed, then matched exactly.
        var v = part.Variables.FirstOrDefault(x => x.Name == name) ?? throw new ArgumentException($"Переменной '{name}' в модели нет.", nameof(name));
        // Refuses while any part or feature expression mentions the name.
        if (Used(part).Contains(name))
            throw new InvalidOperationException(
                $"Переменная '{name}' входит в выражения других переменных или параметров операций: сначала замените её там (set_variable, link_parameter).");
        Delete([v]);
        part.RebuildModel();
    });

    /// <summary>Один проход вычистки; Remaining — освободившиеся после него.</summary>
    public Task<(IReadOnlyList<VariableSpec> Removed, IReadOnlyList<string> Remaining)> DeleteUnusedVariablesAsync() => session.RunAsync(app =>
    {
        var part = ActiveModel.Part(app);
        // A single pass; deleting may free further variables, and Remaining reports them after the
        // rebuild.
        var removed = Sweepable(part);
        Delete(removed);
        if (removed.Count > 0)
            part.RebuildModel();
        return ((IReadOnlyList<VariableSpec>)[.. removed.Select(v => new VariableSpec(v.Name, v.Expression, v.Note, v.External, v.Information))],
            (IReadOnlyList<string>)[.. Sweepable(part).Select(v => v.Name)]);
    });

    private static IEnumerable<string> Used(IPart7 part) =>
        part.Variables.Concat(part.Features.SelectMany(f => f.Variables)).SelectMany(v => ExpressionNames.Variables(v.Expression));

    /// <summary>
    /// Non-information variables whose names appear in no expression. ExceptBy also keeps only the
    /// first variable of any repeated name.
    /// </summary>
    internal static IEnumerable<IVariable7> Unused(IPart7 part) => part.Variables.Where(v => !v.Information).ExceptBy(Used(part), v => v.Name);

    /// <summary>
    /// External variables are kept even when unreferenced.
    /// </summary>
    private static List<IVariable7> Sweepable(IPart7 part) => [.. Unused(part).Where(v => !v.External)];

    /// <summary>
    /// Stops at the first failed delete; earlier deletions stay.
    /// </summary>
    private static void Delete(List<IVariable7> variables) =>
        variables.ForEach(v => _ = v.Delete() ? 0 : throw new InvalidOperationException($"КОМПАС не удалил переменную '{v.Name}'."));

    // Ведущие раньше ведомых.
    private static IEnumerable<VariableSpec> Leading(IReadOnlyList<VariableSpec> specs)
    {
        HashSet<VariableSpec> seen = [];
        // Depth-first: batch variables named in s's expression come before s. The seen set stops
        // repeats and cycles, so a = b + 1 with b = 2 gives b, a.
        IEnumerable<VariableSpec> Visit(VariableSpec s) => seen.Add(s)
            ? specs.Where(d => ExpressionNames.Variables(s.Expression).Contains(d.Name)).SelectMany(Visit).Append(s) : [];
        return specs.SelectMany(Visit);
    }
}
