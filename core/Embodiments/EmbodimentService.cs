namespace Kompas.Mcp.Core.Embodiments;

/// <summary>
/// Исполнения активной модели. prepare выполняется на потоке КОМПАС перед сменой текущего исполнения:
/// модель переоткрывается, хендлы сессии построения теряют смысл.
/// </summary>
public sealed class EmbodimentService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Таблица исполнений; пусто — у модели их нет.</summary>
    public Task<IReadOnlyList<EmbodimentInfo>> ListAsync() => throw new NotImplementedException();

    /// <summary>Делает текущим исполнение с индексом из таблицы.</summary>
    public Task<EmbodimentChange> SetCurrentAsync(int index, Action prepare) => throw new NotImplementedException();

    /// <summary>
    /// Делает текущим исполнение (индекс или обозначение) модели или, с <paramref name="component"/>,
    /// экземпляра в сборке.
    /// </summary>
    public Task<EmbodimentChange> SetCurrentAsync(string? target, Action prepare, int? component) =>
        throw new NotImplementedException();

    /// <summary>Создаёт исполнение; новое становится текущим.</summary>
    public Task<EmbodimentChange> AddAsync(
        EmbodimentKind kind, string number, string? parent, bool depended, string? additionalNumber, Action prepare) =>
        throw new NotImplementedException();

    /// <summary>Удаляет исполнение (не базовое).</summary>
    public Task<EmbodimentChange> DeleteAsync(string target, Action prepare) => throw new NotImplementedException();

    /// <summary>Меняет номер исполнения (не варианта).</summary>
    public Task<EmbodimentChange> RenameAsync(string target, string number) => throw new NotImplementedException();
}
