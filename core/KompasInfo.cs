namespace Kompas.Mcp.Core;

/// <summary>Сведения о подключённом КОМПАС; <see cref="ProcessId"/> 0 — процесс неизвестен.</summary>
public sealed record KompasInfo(
    string Version, int BuildNumber, string Edition, string ProgId, int ProcessId, KompasInstanceMode Mode);
