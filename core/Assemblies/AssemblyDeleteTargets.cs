/*
 * Parses a delete word, component or mate, into the enum; any other word throws.
 */
namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Разбор цели assembly_delete.</summary>
public static class AssemblyDeleteTargets
{
    public static AssemblyDeleteTarget Parse(string target) => Words.Parse<AssemblyDeleteTarget>(target, "Неизвестная цель удаления");
}
