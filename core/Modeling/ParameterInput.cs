/*
 * Holds a size as either a number or a variable expression. ToString yields the expression, or
 * else the number in invariant culture.
 */
using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Размер: число или выражение от переменных.</summary>
public readonly record struct ParameterInput(double Value, string? Expression = null)
{
    public bool IsExpression => Expression is not null;

    public override string ToString() => Expression ?? Value.ToString(CultureInfo.InvariantCulture);
}
