using System.Text.Json.Nodes;

namespace Kompas.Mcp.Core.Appearance;

/// <summary>Текст и машиночитаемая часть об оформлении модели.</summary>
public static class AppearanceText
{
    /// <summary>Раздел appearance в describe_model.</summary>
    public static string RenderModel(ModelAppearance appearance) =>
        FormattableString.Invariant($"Оформление: цвет {appearance.Color}, {Transparency(appearance.Transparency)}")
        + (appearance.Objects.Count == 0 ? "; своих цветов у тел нет"
            : "; свои цвета: " + string.Join(", ", appearance.Objects.Select(o => $"{o.Name} {o.Color} ({Transparency(o.Transparency)})")))
        + (appearance.HasTextures ? "; есть текстуры" : "") + (appearance.HasCutouts ? "; есть вырезы" : "") + ".";

    /// <summary>Раздел appearance в JSON describe_model.</summary>
    public static JsonNode Json(ModelAppearance appearance) => new JsonObject
    {
        ["color"] = appearance.Color, ["transparency"] = appearance.Transparency,
        ["objects"] = new JsonArray([.. appearance.Objects.Select(o => (JsonNode)new JsonObject
        {
            ["name"] = o.Name, ["color"] = o.Color, ["transparency"] = o.Transparency,
        })]),
        ["hasTextures"] = appearance.HasTextures, ["hasCutouts"] = appearance.HasCutouts,
    };

    private static string Transparency(double t) => t > 0 ? FormattableString.Invariant($"прозрачность {t:0.##}") : "непрозрачно";

    /// <summary>Предупреждение к снимку, что прозрачность на нём не видна; всё непрозрачно — null.</summary>
    public static string? TranslucentNote(IReadOnlyList<string> translucent, string documentRef)
        => translucent.Count == 0
            ? null
            : $"⚠ В «{documentRef}» полупрозрачны: {string.Join(", ", translucent)} — на снимке прозрачность не видна.";
}
