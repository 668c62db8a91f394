/*
 * Maps a tool word to a DocumentType, case-insensitively.
 */
namespace Kompas.Mcp.Core.Documents;

/// <summary>Разбор типа документа из слова инструмента.</summary>
public static class DocumentTypes
{
    /// <summary>
    /// Enum.TryParse also accepts numbers such as "2", so the all-letters check keeps only names;
    /// null fails in TryParse before type! is reached.
    /// </summary>
    public static DocumentType Parse(string type) =>
        Enum.TryParse(type?.Trim(), true, out DocumentType t) && type!.Trim().All(char.IsLetter) ? t
        : throw new ArgumentException($"Неизвестный тип документа '{type}'. Допустимо: part | assembly | drawing | fragment | specification | text.");
}
