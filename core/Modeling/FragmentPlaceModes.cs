namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор режима fragment_place; не заданный — copy.</summary>
public static class FragmentPlaceModes
{
    public static FragmentPlaceMode Parse(string? mode) => mode?.Trim().ToLowerInvariant() switch
    {
        null or "" or "copy" => FragmentPlaceMode.Copy,
        "reference" => FragmentPlaceMode.Reference,
        "local" => FragmentPlaceMode.Local,
        "explode" => FragmentPlaceMode.Explode,
        _ => throw new ArgumentException($"mode='{mode}' не поддерживается: reference | copy | local | explode.", nameof(mode)),
    };
}
