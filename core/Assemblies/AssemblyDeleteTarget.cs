namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Что удаляется из сборки.</summary>
public enum AssemblyDeleteTarget
{
    Component,
    Mate,
}
