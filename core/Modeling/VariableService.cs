using System.Runtime.InteropServices;
using Kompas.Mcp.Core.Documents;
using KompasAPI7;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Переменные активной модели: создание и изменение пакетом, удаление, вычистка неиспользуемых.</summary>
public sealed class VariableService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Применяет пакет одним перестроением (при отказе откатывает целиком); результаты — в порядке пакета.</summary>
    public Task<IReadOnlyList<VariableResult>> SetOrCreateVariablesAsync(IReadOnlyList<VariableSpec> specs) => _session.RunAsync(app =>
    {
        var part = ActiveModel.Part(app);
        var before = part.Variables.ToDictionary(v => v.Name, v => (v.Expression, v.Note, v.External, v.Information));
        var created = new List<IVariable7>();
        try
        {
            foreach (var s in Leading(specs))
            {
                var v = part.Variables.FirstOrDefault(x => x.Name == s.Name);
                if (v is null)
                    created.Add(v = part.AddVariable(s.Name, 0, s.Note ?? ""));
                try
                {
                    v.Expression = s.Expression;
                }
                catch (COMException ex)
                {
                    throw new InvalidOperationException($"Переменная '{s.Name}' = «{s.Expression}» не принята: {ex.Message}", ex);
                }
                if (s.Note is not null) v.Note = s.Note;
                if (s.External is { } external) v.External = external;
                if (s.Information is { } information) v.Information = information;
            }
            if (!part.RebuildModel())
                throw new InvalidOperationException("Модель не перестроилась: переменные замкнуты в круг или выражение не вычисляется.");
        }
        catch (Exception ex) when (ex is InvalidOperationException or COMException)
        {
            foreach (var v in part.Variables.Where(v => before.ContainsKey(v.Name)))
                (v.Expression, v.Note, v.External, v.Information) = before[v.Name];
            created.ForEach(v => v.Delete());
            part.RebuildModel();
            throw new InvalidOperationException($"{ex.Message} Пакет не применён: переменные возвращены как были.", ex);
        }
        var used = Used(part);
        var all = part.Variables;
        return (IReadOnlyList<VariableResult>)specs.Select(s => all.First(v => v.Name == s.Name))
            .Select(v => new VariableResult(v.Name, v.Value, v.External, v.Information, !before.ContainsKey(v.Name), Unused(v, used)))
            .ToList();
    });

    public Task DeleteVariableAsync(string name) => _session.RunAsync(app =>
    {
        var part = ActiveModel.Part(app);
        name = name.Trim();
        var v = part.Variables.FirstOrDefault(x => x.Name == name)
            ?? throw new ArgumentException($"Переменной '{name}' в модели нет.", nameof(name));
        if (Used(part).Contains(name))
            throw new InvalidOperationException(
                $"Переменная '{name}' входит в выражения других переменных или параметров операций: сначала замените её там (set_variable, link_parameter).");
        if (!v.Delete())
            throw new InvalidOperationException($"КОМПАС не удалил переменную '{name}'.");
        part.RebuildModel();
    });

    /// <summary>
    /// Один проход вычистки: удаляет то, что ничего не ведёт (кроме external и information);
    /// Remaining — переменные, освободившиеся после удаления.
    /// </summary>
    public Task<(IReadOnlyList<VariableSpec> Removed, IReadOnlyList<string> Remaining)> DeleteUnusedVariablesAsync() => _session.RunAsync(app =>
    {
        var part = ActiveModel.Part(app);
        var removed = Sweepable(part);
        foreach (var v in removed)
            if (!v.Delete())
                throw new InvalidOperationException($"КОМПАС не удалил переменную '{v.Name}'.");
        if (removed.Count > 0)
            part.RebuildModel();
        return ((IReadOnlyList<VariableSpec>)removed.Select(v => new VariableSpec(v.Name, v.Expression, v.Note, v.External, v.Information)).ToList(),
            (IReadOnlyList<string>)Sweepable(part).Select(v => v.Name).ToList());
    });

    /// <summary>Имена, которые встречаются в выражениях переменных и параметров операций.</summary>
    internal static HashSet<string> Used(IPart7 part) =>
        part.Variables.Concat(part.Features.SelectMany(f => f.Variables))
            .SelectMany(v => ExpressionNames.Variables(v.Expression)).ToHashSet(StringComparer.Ordinal);

    /// <summary>Ничего не ведёт и не помечена справочной.</summary>
    internal static bool Unused(IVariable7 v, HashSet<string> used) => !v.Information && !used.Contains(v.Name);

    private static List<IVariable7> Sweepable(IPart7 part)
    {
        var used = Used(part);
        return part.Variables.Where(v => !v.External && Unused(v, used)).ToList();
    }

    // Ведущие раньше ведомых: переменная пакета создаётся после тех из пакета, на которые ссылается.
    private static List<VariableSpec> Leading(IReadOnlyList<VariableSpec> specs)
    {
        var order = new List<VariableSpec>();
        var seen = new HashSet<VariableSpec>();
        void Visit(VariableSpec s)
        {
            if (!seen.Add(s)) return;
            var names = ExpressionNames.Variables(s.Expression).ToHashSet();
            foreach (var d in specs.Where(d => names.Contains(d.Name)))
                Visit(d);
            order.Add(s);
        }
        foreach (var s in specs)
            Visit(s);
        return order;
    }
}
