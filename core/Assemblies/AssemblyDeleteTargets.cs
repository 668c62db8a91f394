namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Разбор цели assembly_delete.</summary>
public static class AssemblyDeleteTargets
{
    /// <summary>component | mate.</summary>
    public static AssemblyDeleteTarget Parse(string target) => target?.Trim().ToLowerInvariant() switch
    {
        "component" => AssemblyDeleteTarget.Component,
        "mate" => AssemblyDeleteTarget.Mate,
        _ => throw new ArgumentException($"Неизвестная цель удаления '{target}'. Допустимо: component | mate."),
    };
}
