namespace Kompas.Mcp.Core.Assemblies;

/// <summary>
/// Компонент или сопряжение, затронутые правкой сборки: Rebuilt — перестроение прошло;
/// RemovedMates — снятые вместе с компонентом сопряжения (null — прочитать не удалось).
/// </summary>
public sealed record AssemblyObjectRef(int Index, string Name, bool Rebuilt, int? RemovedMates = null);
