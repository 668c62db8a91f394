/*
 * Finds expression-valued numbers in raw entity inputs and later puts computed values in their
 * place. Collect and Substitute both walk each entity through Map in the same field order: points,
 * radius, start angle, end angle, height, angle. Because of that shared order, the i-th expression
 * Collect finds is replaced by values[i].
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Выражения в числах примитивов: собрать и подставить.</summary>
public static class SketchEntityExpressions
{
    public static IReadOnlyList<(string Name, ParameterInput Input)> Collect(IReadOnlyList<SketchEntityInput>? entities, string source)
    {
        List<(string, ParameterInput)> found = [];
        foreach (var (i, e) in (entities ?? []).Index())
            Map(e, $"{source}[{i}]", (raw, at) =>
            {
                // Each expression is recorded with its path, for example source[2].points[0][1].
                // Plain numbers and nulls are passed back unchanged.
                if (ParameterInputs.ParseOptional(raw, at) is { IsExpression: true } x) found.Add((at, x));
                return raw;
            });
        return found;
    }

    public static IReadOnlyList<SketchEntityInput>? Substitute(IReadOnlyList<SketchEntityInput>? entities, IReadOnlyList<double> values)
    {
        int next = 0;
        // The next counter runs across all entities, so values needs at least as many items as
        // Collect returned.
        return entities?.Select(e => Map(e, "", (raw, at) => ParameterInputs.ParseOptional(raw, at) is { IsExpression: true } ? values[next++] : raw)).ToList();
    }

    /// <summary>
    /// A null entity stays null. Other fields such as type, text and font are copied as they are.
    /// </summary>
    private static SketchEntityInput Map(SketchEntityInput? e, string at, Func<object?, string, object?> f) => e is null ? null! : e with
    {
        Points = e.Points?.Select((p, i) => p?.Select((v, k) => f(v, $"{at}.points[{i}][{k}]")!).ToArray()!).ToArray(),
        Radius = f(e.Radius, at + ".radius"),
        StartAngle = f(e.StartAngle, at + ".startAngle"),
        EndAngle = f(e.EndAngle, at + ".endAngle"),
        Height = f(e.Height, at + ".height"),
        Angle = f(e.Angle, at + ".angle"),
    };
}
