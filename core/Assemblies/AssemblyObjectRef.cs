namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Затронутый компонент или сопряжение; RemovedMates — снятые с компонентом сопряжения (null — не прочитано).</summary>
public sealed record AssemblyObjectRef(int Index, string Name, bool Rebuilt, int? RemovedMates = null);
