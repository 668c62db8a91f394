namespace Kompas.Mcp.Core.Modeling;

/// <summary>Итог вставки фрагмента: что вставлено и как, и состав документа после вставки.</summary>
public sealed record FragmentPlaceResult(string Path, FragmentPlaceMode Mode, string Contents)
{
    public string Describe() =>
        $"Фрагмент {Path} вставлен ({Mode.ToString().ToLowerInvariant()}). Состав документа: {Contents}.";
}
