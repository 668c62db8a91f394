namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор вида массива и проверка, что набор аргументов подходит этому виду.</summary>
public static class PatternKinds
{
    public static PatternKind Parse(
        string kind, int featureCount, string? axis, object? count, object? step, string? plane, bool reverse, bool geometric)
    {
        PatternKind parsed = EnumInput.Parse<PatternKind>(kind, "kind", "linear | circular | mirror");
        bool mirror = parsed == PatternKind.Mirror;
        bool hasAxis = !string.IsNullOrWhiteSpace(axis);
        bool hasCount = ParameterInputs.ParseOptional(count, "count") is not null;
        bool hasStep = ParameterInputs.ParseOptional(step, "step") is not null;
        // Аргумент чужого вида — знак, что перепутан вид: назвать его, а не молча пропустить.
        string[] foreign = mirror
            ? Names((hasAxis, "axis"), (hasCount, "count"), (hasStep, "step"), (reverse, "reverse"), (geometric, "geometric"))
            : Names((!string.IsNullOrWhiteSpace(plane), "plane"), (reverse && parsed == PatternKind.Linear, "reverse"));
        string[] missing = mirror
            ? []
            : Names((featureCount == 0, "featureIds"), (!hasAxis, "axis"), (!hasCount, "count"), (!hasStep, "step"));
        string word = parsed.ToString().ToLowerInvariant();
        if (foreign.Length > 0)
            throw new ArgumentException($"kind={word} не принимает {string.Join(", ", foreign)}.");
        if (missing.Length > 0)
            throw new ArgumentException($"kind={word} требует {string.Join(", ", missing)}.");
        return parsed;
    }

    private static string[] Names(params (bool Hit, string Name)[] args) => [.. args.Where(a => a.Hit).Select(a => a.Name)];
}
