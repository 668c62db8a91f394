/*
 * Parses the kind of a feature copy and checks its argument set: arguments that belong to another
 * kind are reported first, then missing ones. Each problem is an ArgumentException listing every
 * offending name.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор вида массива и проверка его аргументов.</summary>
public static class PatternKinds
{
    public static PatternKind Parse(string kind, int featureCount, string? axis, object? count, object? step, string? plane, bool reverse, bool geometric)
    {
        PatternKind parsed = EnumInput.Parse<PatternKind>(kind, "kind", "linear | circular | mirror");
        // Mirror accepts no axis, count, step, reverse or geometric, and needs none of them.
        // Linear and circular reject plane, and linear also rejects reverse. Both need featureIds,
        // axis, count and step.
        bool hasAxis = !string.IsNullOrWhiteSpace(axis), hasCount = ParameterInputs.ParseOptional(count, "count") is not null,
            hasStep = ParameterInputs.ParseOptional(step, "step") is not null;
        // Аргумент чужого вида — знак, что перепутан вид.
        (string[] foreign, string[] missing) = parsed == PatternKind.Mirror
            ? (Names((hasAxis, "axis"), (hasCount, "count"), (hasStep, "step"), (reverse, "reverse"), (geometric, "geometric")), [])
            : (Names((!string.IsNullOrWhiteSpace(plane), "plane"), (reverse && parsed == PatternKind.Linear, "reverse")),
                Names((featureCount == 0, "featureIds"), (!hasAxis, "axis"), (!hasCount, "count"), (!hasStep, "step")));
        string word = parsed.ToString().ToLowerInvariant();
        // Kind=linear with reverse=true fails here even when count is also missing.
        if (foreign.Length > 0) throw new ArgumentException($"kind={word} не принимает {string.Join(", ", foreign)}.");
        if (missing.Length > 0) throw new ArgumentException($"kind={word} требует {string.Join(", ", missing)}.");
        return parsed;
    }

    private static string[] Names(params (bool Hit, string Name)[] args) => [.. args.Where(a => a.Hit).Select(a => a.Name)];
}
