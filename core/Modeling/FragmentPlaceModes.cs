/*
 * Maps the mode argument to FragmentPlaceMode: null or blank gives Copy, and other text goes to
 * EnumInput.Parse.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор режима fragment_place; по умолчанию copy.</summary>
public static class FragmentPlaceModes
{
    public static FragmentPlaceMode Parse(string? mode) => string.IsNullOrWhiteSpace(mode) ? FragmentPlaceMode.Copy
        : EnumInput.Parse<FragmentPlaceMode>(mode, "mode", "reference | copy | local | explode");
}
