namespace Kompas.Mcp.Core.Diagnostics;

/// <summary>Сессия журнала: метка процесса сервера, которой помечена каждая запись.</summary>
public static class OperationLogSession
{
    /// <summary>Идентификатор сессии — один на процесс.</summary>
    public static string Id { get; } = Guid.NewGuid().ToString("N")[..12];
}
