namespace Kompas.Mcp.Core.Modeling;

/// <summary>
/// Что построение сообщает о связях размеров с переменными; копится за вызов и уходит в ответ.
/// </summary>
public sealed class FeatureLinkReport
{
    private readonly List<string> _notes = [];

    /// <summary>Глубина, которую КОМПАС вычислил из выражения, мм.</summary>
    public double? ResolvedDepth { get; set; }

    /// <summary>Суффикс ответа: пусто или « заметка заметка».</summary>
    public string Text => _notes.Count == 0 ? "" : " " + string.Join(" ", _notes);

    public void Add(string note) => _notes.Add(note);

    public void Clear()
    {
        _notes.Clear();
        ResolvedDepth = null;
    }
}
