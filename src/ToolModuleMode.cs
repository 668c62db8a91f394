namespace Kompas.Mcp.Host;

/// <summary>Режим модуля инструментов.</summary>
public enum ToolModuleMode
{
    /// <summary>
    /// Enabled is 0, so the default mode keeps a module on.
    /// </summary>
    Enabled = 0,
    Hidden = 1,
    Disabled = 2
}
