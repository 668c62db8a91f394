/*
 * Gathers notes on sizes linked to variables during one call, plus the resolved depth. Text puts a
 * space before each note, and Clear empties both.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Связи размеров с переменными за вызов — в ответ.</summary>
public sealed class FeatureLinkReport
{
    private readonly List<string> _notes = [];

    public double? ResolvedDepth { get; set; }

    public string Text => string.Concat(_notes.Select(n => " " + n));

    public void Add(string note) => _notes.Add(note);

    public void Clear()
    {
        _notes.Clear();
        ResolvedDepth = null;
    }
}
