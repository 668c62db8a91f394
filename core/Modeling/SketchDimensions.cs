/*
 * Validates requested driving dimensions against the entities of the same call, groups touching
 * entities and chooses entities to fix. Parse runs first. SketchDrawing.Dimension then passes
 * Groups into EntitiesToFix to get the SketchFix list. DescribeAnchoring and Describe format the
 * outcome.
 */
using static Kompas.Mcp.Core.Modeling.SketchDimensionKind;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Управляющие размеры эскиза: разбор, привязка, ответ.</summary>
public static class SketchDimensions
{
    private const string Help = " — help(topic=\"sketch-dimensions\").";

    /// <summary>
    /// A null list gives no dimensions. A null element becomes an empty input and fails on kind at
    /// its index.
    /// </summary>
    public static IReadOnlyList<SketchDimension> Parse(IReadOnlyList<SketchDimensionInput>? inputs, IReadOnlyList<SketchEntity> entities) =>
        [.. (inputs ?? []).Select((d, i) => One(d ?? new(), entities, $"dimensions[{i}]"))];

    private static SketchDimension One(SketchDimensionInput d, IReadOnlyList<SketchEntity> entities, string at)
    {
        static bool Line(SketchEntity? e) => e?.Type is "line" or "axis" or "polyline" or "rectangle";
        // IsDefined rejects numeric strings outside the enum, which TryParse alone would accept; a
        // null kind fails TryParse.
        if (!Enum.TryParse(d.Kind, true, out SketchDimensionKind kind) || !Enum.IsDefined(kind))
            throw new ArgumentException($"{at}.kind='{d.Kind}': length | horizontal | vertical | distance | radius | diameter | angle{Help}");
        SketchEntity e = Entity(d.Entity, d.Point, entities, at);
        var to = d.To;
        string? axis = to?.Ref?.Trim().ToLowerInvariant();
        SketchEntity? other = to is { IsRef: false } ? Entity(to.Entity, to.Point, entities, at + ".to") : null;
        // Radius and diameter take only a circle, arc or fillet, without to. Length takes a
        // straight entity, without to. Distance requires to. Angle needs two straight entities, or
        // one plus xAxis or yAxis. Horizontal and vertical need a straight entity only when to is
        // absent.
        bool wrong = kind switch
        {
            Radius or Diameter => e.Type is not ("circle" or "arc" or "fillet") || to is not null,
            Length => !Line(e) || to is not null,
            Distance => to is null,
            Angle => !Line(e) || !(Line(other) || axis is "xaxis" or "yaxis"),
            _ => to is null && !Line(e),
        };
        // Also refused are an unknown ref, and a to that gives both ref and entity.
        if (wrong || axis is not (null or "origin" or "xaxis" or "yaxis") || to is { IsRef: true, Entity: not null })
            throw new ArgumentException($"{at}: {kind.ToString().ToLowerInvariant()} к {e.Type} с такими to не накладывается{Help}");
        ParameterInput value = ParameterInputs.ParseOptional(d.Value, at + ".value") ?? throw new ArgumentException($"{at}.value: нужно число или выражение{Help}");
        // Only numeric values are sign-checked, and !(> 0) also rejects NaN; expressions pass.
        // Entity! holds because Entity() threw on a missing index.
        return !value.IsExpression && kind is Length or Radius or Diameter && !(value.Value > 0)
            ? throw new ArgumentException($"{at}.value={value}: размер должен быть больше нуля.")
            : new(kind, d.Entity!.Value, d.Point, to, value);
    }

    /// <summary>
    /// The index must lie in the entity list, and a point must lie in that entity's anchor list.
    /// </summary>
    private static SketchEntity Entity(int? index, int? point, IReadOnlyList<SketchEntity> entities, string at) =>
        index is not { } i || i < 0 || i >= entities.Count
            ? throw new ArgumentException($"{at}.entity={index}: номер примитива этого вызова, 0…{entities.Count - 1}{Help}")
            : point is { } p && (p < 0 || p >= entities[i].Anchors().Count)
            ? throw new ArgumentException($"{at}.point={p}: у {entities[i].Type} [{i}] точки 0…{entities[i].Anchors().Count - 1}{Help}")
            : entities[i];

    public static IReadOnlyList<IReadOnlyList<int>> Groups(IReadOnlyList<SketchEntity> entities)
    {
        int[] root = [.. Enumerable.Range(0, entities.Count)];
        int Find(int i) => root[i] == i ? i : root[i] = Find(root[i]);
        for (int i = 0; i < entities.Count; i++)
            for (int j = 0; j < i; j++)
                if (entities[i].Anchors().Any(a => entities[j].Anchors().Any(b => SketchEdge.Near(a, b))))
                    root[Find(i)] = Find(j);
        return [.. Enumerable.Range(0, entities.Count).GroupBy(Find).Select(g => (IReadOnlyList<int>)[.. g])];
    }

    /// <summary>В группе с размерами, но без to.ref, фиксируется первый примитив без размеров.</summary>
    public static IReadOnlyList<SketchFix> EntitiesToFix(
        IReadOnlyList<SketchEntity> entities, IReadOnlyList<IReadOnlyList<int>> groups, IReadOnlyList<SketchDimension> dimensions)
    {
        // touched holds every entity any dimension starts or ends on, and anchored holds those
        // dimensioned to origin or an axis. A group [0,1,2] with only a length on 0 fixes 1. A
        // group whose members are all touched, text or fillets gets no fix.
        var touched = dimensions.SelectMany(d => d.To?.Entity is { } t ? [d.Entity, t] : new[] { d.Entity }).ToHashSet();
        var anchored = dimensions.Where(d => d.To is { IsRef: true }).Select(d => d.Entity).ToHashSet();
        return [.. groups.Where(g => g.Any(touched.Contains) && !g.Any(anchored.Contains))
            .Select(g => g.FirstOrDefault(i => !touched.Contains(i) && entities[i].Type is not ("text" or "fillet"), -1))
            .Where(i => i >= 0).Select(i => new SketchFix(i))];
    }

    /// <summary>
    /// An anchored sketch adds text only for fixes. An unanchored sketch without fixes warns that
    /// the solver may move the whole contour.
    /// </summary>
    public static string DescribeAnchoring(IReadOnlyList<SketchFix> fixes, bool anchored) =>
        (anchored ? "" : " ⚠ Эскиз не привязан к модели: ни один размер не идёт к to.ref origin | xAxis | yAxis.")
        + (fixes.Count == 0 ? anchored ? "" : " Решатель может сдвинуть контур целиком" + Help
            : $" Зафиксированы примитивы {string.Join(", ", fixes.Select(f => $"[{f.Entity}]"))}, чтобы их группы не уплыли{Help}");

    /// <summary>Значения нужны лишь для проверки выражений: размер получает само выражение.</summary>
    public static IReadOnlyList<SketchDimension> WithValues(IReadOnlyList<SketchDimension> dimensions, IReadOnlyList<double> values) => dimensions;

    /// <summary>
    /// Returns an empty string when there are no dimensions; a null state adds no phrase after the
    /// values.
    /// </summary>
    public static string Describe(IReadOnlyList<SketchDimension> dimensions, IReadOnlyList<(string Name, double? Reached)> reached, SketchConstraintState? state) =>
        dimensions.Count == 0 ? "" : " Размеры: " + string.Join("; ", reached.Select(r => r.Reached is { } v
            ? FormattableString.Invariant($"{r.Name} = {v:0.###}") : $"{r.Name} — не наложен")) + "." + state switch
        {
            SketchConstraintState.FullyDefined => " Эскиз полностью определён.",
            SketchConstraintState.Underdefined => " Эскиз определён не полностью.",
            SketchConstraintState.Overdefined => " ⚠ Эскиз переопределён: размеры противоречат друг другу.",
            _ => "",
        };
}
