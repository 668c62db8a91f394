namespace Kompas.Mcp.Host;

/// <summary>Режим подтверждения вызовов.</summary>
public enum ConfirmMode
{
    /// <summary>
    /// Ask is 0, so the default mode is to ask.
    /// </summary>
    Ask = 0,
    Allow = 1
}
