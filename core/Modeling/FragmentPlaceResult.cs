namespace Kompas.Mcp.Core.Modeling;

/// <summary>Итог вставки фрагмента и состав документа.</summary>
public sealed record FragmentPlaceResult(string Path, FragmentPlaceMode Mode, string Contents)
{
    public string Describe() => $"Фрагмент {Path} вставлен ({Mode.ToString().ToLowerInvariant()}). Состав документа: {Contents}.";
}
