/*
 * Extracts identifiers from variable expressions with one regex, split by whether an opening
 * parenthesis follows: calls are functions, and the rest are variables.
 */
using System.Text.RegularExpressions;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Имена в выражениях переменных.</summary>
public static partial class ExpressionNames
{
    /// <summary>Идентификаторы перед «(», без повторов.</summary>
    public static IEnumerable<string> Functions(string expression) => Names(expression, true).Distinct();

    internal static IEnumerable<string> Variables(string expression) => Names(expression, false);

    private static IEnumerable<string> Names(string expression, bool calls) =>
        Name().Matches(expression).Where(m => m.Groups[2].Success == calls).Select(m => m.Groups[1].Value);

    /// <summary>
    /// The lookbehind skips names after a dot or a digit, so in 'a.b(1)' only 'a' matches, as a
    /// variable.
    /// </summary>
    [GeneratedRegex(@"(?<![\p{L}\d_.])([\p{L}_][\p{L}\d_]*)(\s*\()?")]
    private static partial Regex Name();
}
