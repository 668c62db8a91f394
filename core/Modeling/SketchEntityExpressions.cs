namespace Kompas.Mcp.Core.Modeling;

/// <summary>Выражения в числах примитивов: собрать по порядку обхода и подставить вычисленные значения.</summary>
public static class SketchEntityExpressions
{
    /// <summary>Выражения с именами мест вида «entities[2].radius», в порядке обхода.</summary>
    public static IReadOnlyList<(string Name, ParameterInput Input)> Collect(
        IReadOnlyList<SketchEntityInput>? entities, string source)
    {
        List<(string, ParameterInput)> found = [];
        foreach (var (e, i) in (entities ?? []).Select((e, i) => (e, i)))
            Map(e, $"{source}[{i}]", (raw, at) =>
            {
                if (ParameterInputs.ParseOptional(raw, at) is { IsExpression: true } input) found.Add((at, input));
                return raw;
            });
        return found;
    }

    /// <summary>Копия примитивов, где выражения по порядку обхода заменены на <paramref name="values"/>.</summary>
    public static IReadOnlyList<SketchEntityInput>? Substitute(
        IReadOnlyList<SketchEntityInput>? entities, IReadOnlyList<double> values)
    {
        int next = 0;
        return entities?.Select(e => Map(e, "", (raw, at) =>
            ParameterInputs.ParseOptional(raw, at) is { IsExpression: true } ? values[next++] : raw)).ToList();
    }

    // Один порядок обхода для сбора и подстановки: точки, radius, startAngle, endAngle, height, angle.
    private static SketchEntityInput Map(SketchEntityInput? e, string at, Func<object?, string, object?> f) =>
        e is null ? null! : new()
        {
            Type = e.Type,
            Points = e.Points?.Select((p, i) => p?.Select((v, k) => f(v, $"{at}.points[{i}][{k}]")!).ToArray()!).ToArray(),
            Radius = f(e.Radius, at + ".radius"),
            StartAngle = f(e.StartAngle, at + ".startAngle"),
            EndAngle = f(e.EndAngle, at + ".endAngle"),
            Height = f(e.Height, at + ".height"),
            Angle = f(e.Angle, at + ".angle"),
            Closed = e.Closed,
            Text = e.Text,
            FontName = e.FontName,
            WidthFactor = e.WidthFactor,
            Bold = e.Bold,
            Italic = e.Italic,
        };
}
