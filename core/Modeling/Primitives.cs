/*
 * Maps the primitive tool's text arguments to enums.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор аргументов инструмента primitive.</summary>
public static class Primitives
{
    public static PrimitiveKind ParseKind(string kind) => EnumInput.Parse<PrimitiveKind>(kind, "kind", "block | cylinder | sphere | cone");

    /// <summary>
    /// Tool words differ from enum names: union maps to Boss and subtract to Cut. Any other word
    /// throws with the allowed list.
    /// </summary>
    public static PrimitiveResult ParseResult(string result) => EnumInput.Key(result, "result") switch
    {
        "new" => PrimitiveResult.New,
        "union" => PrimitiveResult.Boss,
        "subtract" => PrimitiveResult.Cut,
        "intersect" => PrimitiveResult.Intersect,
        _ => throw new ArgumentException($"Неизвестное значение result '{result}'. Допустимо: new | union | subtract | intersect."),
    };
}
