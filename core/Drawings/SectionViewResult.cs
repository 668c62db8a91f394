namespace Kompas.Mcp.Core.Drawings;

/// <summary>Построенный разрез или сечение: паспорт вида, буква, число штриховок.</summary>
public sealed record SectionViewResult(DrawingViewInfo View, string Label, SectionKind Kind, int Hatches)
{
    public string Describe() =>
        $"{(Kind == SectionKind.Cut ? "Разрез" : "Сечение")} {Label}-{Label}: штриховок {Hatches}.\n{View.Describe()}";
}
