using System.Text.RegularExpressions;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Имена в выражениях переменных.</summary>
public static partial class ExpressionNames
{
    /// <summary>Имена функций — идентификаторы перед «(», без повторов.</summary>
    public static IEnumerable<string> Functions(string expression) =>
        Call().Matches(expression).Select(m => m.Groups[1].Value).Distinct(StringComparer.Ordinal);

    /// <summary>Имена переменных в выражении — идентификаторы не перед «(».</summary>
    internal static IEnumerable<string> Variables(string expression) => Name().Matches(expression).Select(m => m.Value);

    [GeneratedRegex(@"(?<![\p{L}\d_.])([\p{L}_][\p{L}\d_]*)\s*\(")]
    private static partial Regex Call();

    [GeneratedRegex(@"(?<![\p{L}\d_.])[\p{L}_][\p{L}\d_]*(?![\p{L}\d_]|\s*\()")]
    private static partial Regex Name();
}
