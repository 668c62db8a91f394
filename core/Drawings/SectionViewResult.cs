namespace Kompas.Mcp.Core.Drawings;

/// <summary>Построенный разрез или сечение: паспорт вида, буква, число штриховок.</summary>
public sealed record SectionViewResult
{
    public string Describe() => throw new NotImplementedException();
}
