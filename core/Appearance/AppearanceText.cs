/*
 * Turns a ModelAppearance into a one-line summary or JSON, and builds a warning that names
 * translucent objects, because a snapshot does not show transparency.
 */
using System.Text.Json.Nodes;
using Kompas.Mcp.Core.Query;

namespace Kompas.Mcp.Core.Appearance;

/// <summary>Текст и JSON об оформлении модели.</summary>
public static class AppearanceText
{
    public static string RenderModel(ModelAppearance a) => $"Оформление: цвет {a.Color}, {Transparency(a.Transparency)}"
        + (a.Objects.Count == 0 ? "; своих цветов у тел нет" : "; свои цвета: " + string.Join(", ", a.Objects.Select(o => $"{o.Name} {o.Color} ({Transparency(o.Transparency)})")))
        + (a.HasTextures ? "; есть текстуры" : "") + (a.HasCutouts ? "; есть вырезы" : "") + ".";

    public static JsonNode Json(ModelAppearance appearance) => InspectionJson.Node(appearance);

    public static string? TranslucentNote(IReadOnlyList<string> translucent, string documentRef) => translucent.Count == 0 ? null
        : $"⚠ В «{documentRef}» полупрозрачны: {string.Join(", ", translucent)} — на снимке прозрачность не видна.";

    /// <summary>
    /// Zero reads as opaque; above zero the value is printed in invariant culture with up to two
    /// decimals, so 0.5 prints as 0.5 and 0.333 as 0.33.
    /// </summary>
    private static string Transparency(double t) => t > 0 ? FormattableString.Invariant($"прозрачность {t:0.##}") : "непрозрачно";
}
