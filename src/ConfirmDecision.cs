namespace Kompas.Mcp.Host;

/// <summary>Решение о подтверждении вызова.</summary>
public enum ConfirmDecision
{
    /// <summary>
    /// Pass is 0, so the default value lets the call through without confirmation.
    /// </summary>
    Pass = 0,
    Ask = 1
}
