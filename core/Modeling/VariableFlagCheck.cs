/*
 * Lists variables whose requested Information or External flag differs from what KOMPAS reports
 * after a batch. Only specs that set the flag are checked. Each spec is matched to the first
 * result with the same name.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Признаки, которые пакет просил, а КОМПАС не показал.</summary>
public static class VariableFlagCheck
{
    public static IReadOnlyList<string> InformationNotApplied(IReadOnlyList<VariableSpec> specs, IReadOnlyList<VariableResult> applied) =>
        Check(specs, applied, s => s.Information, r => r.Information);

    public static IReadOnlyList<string> ExternalNotApplied(IReadOnlyList<VariableSpec> specs, IReadOnlyList<VariableResult> applied) =>
        Check(specs, applied, s => s.External, r => r.External);

    // Нет в результатах — признак тоже потерян.
    private static List<string> Check(IReadOnlyList<VariableSpec> specs, IReadOnlyList<VariableResult> applied,
        Func<VariableSpec, bool?> wanted, Func<VariableResult, bool> actual) =>
        [.. specs.Where(s => wanted(s) is { } w && (applied.FirstOrDefault(x => x.Name == s.Name) is not { } r || actual(r) != w)).Select(s => s.Name)];
}
