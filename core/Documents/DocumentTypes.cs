namespace Kompas.Mcp.Core.Documents;

/// <summary>Разбор типа документа из слова инструмента.</summary>
public static class DocumentTypes
{
    /// <summary>part | assembly | drawing | fragment | specification | text; регистр и пробелы по краям не важны.</summary>
    public static DocumentType Parse(string type) => type?.Trim().ToLowerInvariant() switch
    {
        "part" => DocumentType.Part,
        "assembly" => DocumentType.Assembly,
        "drawing" => DocumentType.Drawing,
        "fragment" => DocumentType.Fragment,
        "specification" => DocumentType.Specification,
        "text" => DocumentType.Text,
        _ => throw new ArgumentException(
            $"Неизвестный тип документа '{type}'. Допустимо: part | assembly | drawing | fragment | specification | text."),
    };
}
