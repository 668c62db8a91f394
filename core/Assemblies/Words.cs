/*
 * Converts enum names to snake_case tool words and parses them back, so every parser shares one
 * spelling and one error that lists the allowed words.
 */
using System.Text.RegularExpressions;

namespace Kompas.Mcp.Core.Assemblies;

/// <summary>PlaneXy ↔ plane_xy.</summary>
internal static partial class Words
{
    /// <summary>
    /// The trimmed, lower-cased text is compared with each value's word; null text matches nothing
    /// and throws.
    /// </summary>
    public static T Parse<T>(string? text, string unknown) where T : struct, Enum =>
        Enum.GetValues<T>().Cast<T?>().FirstOrDefault(v => Word(v!.Value) == text?.Trim().ToLowerInvariant())
        ?? throw new ArgumentException($"{unknown} '{text}'. Допустимо: {string.Join(" | ", Enum.GetValues<T>().Select(v => Word(v)))}.");

    public static string Word(Enum value) => Capital().Replace(value.ToString(), "_$1").ToLowerInvariant();

    [GeneratedRegex("(?<=[a-z])([A-Z])")]
    private static partial Regex Capital();
}
