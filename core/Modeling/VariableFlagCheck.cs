namespace Kompas.Mcp.Core.Modeling;

/// <summary>Признаки, которые пакет просил, а КОМПАС после перестроения не показал.</summary>
public static class VariableFlagCheck
{
    /// <summary>Имена переменных, у которых information вышел не таким, как просили.</summary>
    public static IReadOnlyList<string> NotApplied(IReadOnlyList<VariableSpec> specs, IReadOnlyList<VariableResult> applied) =>
        Check(specs, applied, s => s.Information, r => r.Information);

    /// <summary>Имена переменных, у которых external вышел не таким, как просили.</summary>
    public static IReadOnlyList<string> ExternalNotApplied(IReadOnlyList<VariableSpec> specs, IReadOnlyList<VariableResult> applied) =>
        Check(specs, applied, s => s.External, r => r.External);

    // A variable missing from the results lost its flag too, so it is listed rather than skipped.
    private static List<string> Check(IReadOnlyList<VariableSpec> specs, IReadOnlyList<VariableResult> applied,
        Func<VariableSpec, bool?> wanted, Func<VariableResult, bool> actual) =>
        specs.Where(s => wanted(s) is { } w
                         && (applied.FirstOrDefault(x => x.Name == s.Name) is not { } r || actual(r) != w))
             .Select(s => s.Name).ToList();
}
