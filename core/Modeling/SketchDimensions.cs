using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Управляющие размеры эскиза: разбор, привязка, вычисленные значения и строка ответа.</summary>
public static class SketchDimensions
{
    private const string Help = " — help(topic=\"sketch-dimensions\").";

    /// <summary>Размеры с номерами, сверенными с <paramref name="entities"/>.</summary>
    public static IReadOnlyList<SketchDimension> Parse(
        IReadOnlyList<SketchDimensionInput>? inputs, IReadOnlyList<SketchEntity> entities) =>
        [.. (inputs ?? []).Select((d, i) => One(d, entities, $"dimensions[{i}]"))];

    private static SketchDimension One(SketchDimensionInput? d, IReadOnlyList<SketchEntity> entities, string at)
    {
        if (d is null) throw new ArgumentException($"{at}: пустая запись — нужен объект {{kind, entity, value}}{Help}");
        if (!Enum.TryParse(d.Kind?.Trim(), true, out SketchDimensionKind kind) || !Enum.IsDefined(kind))
            throw new ArgumentException($"{at}: kind='{d.Kind}' — ожидается length | horizontal | vertical | distance | radius | diameter | angle{Help}");
        SketchEntity entity = Entity(d.Entity, d.Point, entities, at);
        SketchDimensionTarget? to = d.To;
        if (to is { IsRef: true, Entity: not null })
            throw new ArgumentException($"{at}.to: либо entity, либо ref — не оба{Help}");
        if (to is { IsRef: true } && to.Ref!.Trim().ToLowerInvariant() is not ("origin" or "xaxis" or "yaxis"))
            throw new ArgumentException($"{at}.to.ref='{to.Ref}' — ожидается origin | xAxis | yAxis{Help}");
        SketchEntity? other = to is { IsRef: false } ? Entity(to.Entity, to.Point, entities, at + ".to") : null;
        bool lineLike = entity.Type is "line" or "axis" or "polyline" or "rectangle";
        string wrong = kind switch
        {
            SketchDimensionKind.Radius or SketchDimensionKind.Diameter when entity.Type is not ("circle" or "arc" or "fillet") || to is not null =>
                "радиус и диаметр — у circle, arc или fillet, без to",
            SketchDimensionKind.Length when !lineLike || to is not null =>
                "length — длина отрезка (у ломаной и прямоугольника — стороны point), без to; расстояние между примитивами — distance",
            SketchDimensionKind.Distance when to is null => "distance — между точкой entity и to (entity или ref)",
            SketchDimensionKind.Horizontal or SketchDimensionKind.Vertical when to is null && !lineLike =>
                "без to horizontal/vertical — проекция отрезка; иначе задайте to",
            SketchDimensionKind.Angle when !lineLike || to is null || other is { Type: not ("line" or "axis" or "polyline" or "rectangle") }
                || to.IsRef && to.Ref!.Trim().Equals("origin", StringComparison.OrdinalIgnoreCase) =>
                "angle — между отрезком entity и отрезком to.entity либо осью to.ref xAxis | yAxis",
            _ => "",
        };
        if (wrong.Length > 0) throw new ArgumentException($"{at} ({kind.ToString().ToLowerInvariant()}): {wrong}{Help}");
        ParameterInput value = ParameterInputs.ParseOptional(d.Value, at + ".value")
            ?? throw new ArgumentException($"{at}: value не задан — число или выражение{Help}");
        if (!value.IsExpression && kind is SketchDimensionKind.Length or SketchDimensionKind.Radius or SketchDimensionKind.Diameter && !(value.Value > 0))
            throw new ArgumentException($"{at}: value={value} — размер должен быть больше нуля.");
        return new SketchDimension(kind, d.Entity!.Value, d.Point, to, value);
    }

    private static SketchEntity Entity(int? index, int? point, IReadOnlyList<SketchEntity> entities, string at)
    {
        if (index is not { } i || i < 0 || i >= entities.Count)
            throw new ArgumentException($"{at}.entity={index}: номер примитива этого вызова, 0…{entities.Count - 1}{Help}");
        int count = entities[i].Anchors().Count;
        if (point is { } p && (p < 0 || p >= count))
            throw new ArgumentException($"{at}.point={p}: у {entities[i].Type} [{i}] точки 0…{count - 1}{Help}");
        return entities[i];
    }

    /// <summary>Связные группы примитивов — номера по группам.</summary>
    public static IReadOnlyList<IReadOnlyList<int>> Groups(IReadOnlyList<SketchEntity> entities)
    {
        int[] root = [.. Enumerable.Range(0, entities.Count)];
        int Find(int i) => root[i] == i ? i : root[i] = Find(root[i]);
        for (int i = 0; i < entities.Count; i++)
            for (int j = 0; j < i; j++)
                if (entities[i].Anchors().Any(a => entities[j].Anchors().Any(b => Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y) < 1e-6)))
                    root[Find(i)] = Find(j);
        return [.. Enumerable.Range(0, entities.Count).GroupBy(Find).Select(g => (IReadOnlyList<int>)[.. g])];
    }

    /// <summary>
    /// Что зафиксировать, чтобы размеры не сдвинули группы без привязки: в каждой группе с размерами, но без
    /// размера к началу координат или осям, — первый примитив без размеров.
    /// </summary>
    public static IReadOnlyList<SketchFix> EntitiesToFix(
        IReadOnlyList<SketchEntity> entities, IReadOnlyList<IReadOnlyList<int>> groups, IReadOnlyList<SketchDimension> dimensions)
    {
        var touched = dimensions.SelectMany(d => d.To?.Entity is { } t ? [d.Entity, t] : new[] { d.Entity }).ToHashSet();
        var anchored = dimensions.Where(d => d.To is { IsRef: true }).Select(d => d.Entity).ToHashSet();
        return [.. groups
            .Where(g => g.Any(touched.Contains) && !g.Any(anchored.Contains))
            .Select(g => g.FirstOrDefault(i => !touched.Contains(i) && entities[i].Type is not ("text" or "fillet"), -1))
            .Where(i => i >= 0)
            .Select(i => new SketchFix(i))];
    }

    /// <summary>Предупреждение о привязке эскиза к модели: пусто, если привязан.</summary>
    public static string DescribeAnchoring(IReadOnlyList<SketchFix> fixes, bool anchored)
    {
        string list = string.Join(", ", fixes.Select(f => $"[{f.Entity}]"));
        return (anchored, fixes.Count) switch
        {
            (true, 0) => "",
            (true, _) => $" Зафиксированы примитивы {list}: их группы не связаны размерами с моделью.",
            (false, 0) => " ⚠ Эскиз не привязан к модели: ни один размер не идёт к to.ref origin | xAxis | yAxis — решатель может сдвинуть контур целиком" + Help,
            _ => $" ⚠ Эскиз не привязан к модели размерами to.ref origin | xAxis | yAxis; чтобы контур не уплыл, зафиксированы примитивы {list}" + Help,
        };
    }

    public static IReadOnlyList<SketchDimension> WithValues(
        IReadOnlyList<SketchDimension> dimensions, IReadOnlyList<double> values) =>
        [.. dimensions.Select((d, i) => d with { Resolved = values[i] })];

    /// <summary>Суффикс ответа: достигнутые значения размеров и определённость эскиза.</summary>
    public static string Describe(
        IReadOnlyList<SketchDimension> dimensions, IReadOnlyList<(string Name, double? Reached)> reached, SketchConstraintState? state)
    {
        if (dimensions.Count == 0) return "";
        string values = string.Join("; ", reached.Select(r => r.Reached is { } v
            ? string.Create(CultureInfo.InvariantCulture, $"{r.Name} = {v:0.###}")
            : $"{r.Name} — не наложен"));
        string solved = state switch
        {
            SketchConstraintState.FullyDefined => " Эскиз полностью определён.",
            SketchConstraintState.Underdefined => " Эскиз определён не полностью.",
            SketchConstraintState.Overdefined => " ⚠ Эскиз переопределён: размеры противоречат друг другу.",
            _ => "",
        };
        return $" Размеры: {values}.{solved}";
    }
}
