using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Query;

/// <summary>Разделы осмотра модели и их текст для ответа.</summary>
public static class InspectionText
{
    /// <summary>Разделы describe_model.</summary>
    [Flags]
    public enum ModelSections
    {
        Box = 1,
        Mass = 2,
        Bodies = 4,
        Topology = 8,
        Tree = 16,
        Variables = 32,
        Components = 64,
        Mates = 128,
        Embodiments = 256,
        Errors = 512,
        Selection = 1024,
        Appearance = 2048,
    }

    /// <summary>Все разделы, кроме selection и appearance: их в «все» нет.</summary>
    private const ModelSections All = (ModelSections)1023;

    /// <summary>Разделы из списка через запятую; пусто — все.</summary>
    public static ModelSections ParseSections(string? sections)
    {
        if (string.IsNullOrWhiteSpace(sections)) return All;
        string[] names = Enum.GetNames<ModelSections>();
        ModelSections result = 0;
        foreach (string word in sections.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            result |= names.Contains(word, StringComparer.OrdinalIgnoreCase)
                ? Enum.Parse<ModelSections>(word, true)
                : throw new ArgumentException($"Неизвестный раздел '{word}'. Допустимо: "
                    + string.Join(", ", names.Select(n => n.ToLowerInvariant())) + ".");
        }
        // Errors are read against bodies and mass: a failed node may split the part.
        return result.HasFlag(ModelSections.Errors) ? result | ModelSections.Bodies | ModelSections.Mass : result;
    }

    /// <summary>Текст запрошенных разделов модели: числа — мм, мм², мм³, г (от 1000 г — кг).</summary>
    public static string Render(ModelDescription description, ModelSections sections)
    {
        var d = description;
        bool Has(ModelSections s) => sections.HasFlag(s);
        List<string> lines = [$"{(d.IsAssembly ? "Сборка" : "Деталь")} «{d.Name}»"];
        if (d.NeedsRebuild) lines.Add("⚠ needsRebuild: модель ждёт пересборки — числа ниже до правок (вызовите rebuild).");
        if (Has(ModelSections.Box)) lines.Add("Габарит: " + (d.Box is { } b ? Size(b) : "тел нет"));
        if (Has(ModelSections.Mass) && d.Mass is { } m)
        {
            lines.Add(Inv($"Масса: {Mass(m.Mass)} при плотности {m.Density:0.###} г/см³; объём {m.Volume:F2} мм³, площадь {m.Area:F2} мм², центр масс {Point(m.Centre)} мм"));
        }
        if (Has(ModelSections.Bodies) && d.Bodies is { } bodies)
        {
            lines.Add($"Тела: {bodies.Count}");
            lines.AddRange(bodies.Select(x => Inv($"  [{x.Index}] {x.Name}: объём {x.Volume:F2} мм³, габарит {Size(x.Box)}")));
        }
        if (Has(ModelSections.Topology) && d.FaceTypes is { } faces && d.EdgeTypes is { } edges)
        {
            lines.Add($"Топология: граней {faces.Values.Sum()}{Types(faces)}, рёбер {edges.Values.Sum()}{Types(edges)}");
        }
        if (Has(ModelSections.Tree) && d.Tree is { } tree)
        {
            lines.Add($"Дерево: узлов {tree.Count}");
            lines.AddRange(tree.Select(n => $"  [{n.Index}] {n.Name}{(n.Excluded ? " (исключён)" : "")}{(n.Error.Length > 0 ? " ⚠ ошибка" : "")}"
                + (n.Parameters.Count > 0 ? ": " + string.Join("; ", n.Parameters.Select(p => $"{p.Note} {Value(p)}")) : "")));
        }
        if (Has(ModelSections.Variables) && d.Variables is { } variables)
        {
            lines.Add($"Переменные: {variables.Count}");
            lines.AddRange(variables.Select(v => $"  {Value(v)}{(v.Note.Length > 0 ? " — " + v.Note : "")}"));
        }
        if (Has(ModelSections.Errors) && d.Errors is { } errors)
        {
            lines.Add(errors.Count == 0 ? "Узлов в ошибке нет" : $"Узлы в ошибке: {errors.Count}");
            lines.AddRange(errors.Select(n => $"  [{n.Index}] {n.Name}: {n.Error}"));
        }
        if (Has(ModelSections.Components) && d.Components is { } components)
        {
            lines.Add($"Компоненты: {components.Count}");
            lines.AddRange(components.Select(c => Inv($"  [{c.Index}] {c.Name}: origin {Point(c.Origin)} мм, rx {c.Rx:0.##}°, ry {c.Ry:0.##}°, rz {c.Rz:0.##}°")));
        }
        if (Has(ModelSections.Mates) && d.Mates is { } mates)
        {
            lines.Add($"Сопряжения: {mates.Count}");
            lines.AddRange(mates.Select(x => $"  [{x.Index}] {x.Type}: {x.Objects}"));
        }
        if (Has(ModelSections.Embodiments) && d.Embodiments is { } embodiments)
        {
            lines.Add($"Исполнения: {embodiments.Count}");
            lines.AddRange(embodiments.Select(e => $"  [{e.Index}] {e.Marking}{(e.Current ? " (текущее)" : "")}"
                + (e.Box is { } eb ? ", габарит " + Size(eb) : "") + (e.Mass is { } g ? ", масса " + Mass(g) : "")));
        }
        return string.Join("\n", lines);
    }

    /// <summary>Текст выделенного человеком в окне.</summary>
    public static string RenderSelection(SelectionSnapshot selection) => selection.Items.Count == 0
        ? "Выделено: ничего (человек в окне ничего не выделил)."
        : $"Выделено: {selection.Items.Count}\n" + string.Join("\n", selection.Items.Select(i => "  " + i));

    /// <summary>Строка о грани: индекс, тип, площадь, число рёбер.</summary>
    public static string FaceSummary(FaceDetail face) => Inv($"Грань [{face.Index}]: {face.Type}, площадь {face.Area:F2} мм², рёбер {face.EdgeCount}");

    /// <summary>Строка о ребре: индекс, тип, длина.</summary>
    public static string EdgeSummary(EdgeDetail edge) => Inv($"Ребро [{edge.Index}]: {edge.Type}, длина {edge.Length:F2} мм")
        + (edge.Convexity is null ? "" : Inv($", {edge.Convexity} {edge.FacesAngle:F1}°"));

    /// <summary>Радиус и центр окружности или дуги; у прочих рёбер пусто.</summary>
    public static string EdgeCircular(EdgeDetail edge) => edge.Radius is { } r && edge.Center is { } c
        ? Inv($", радиус {r:F2} мм, центр {Point(c)}")
        : "";

    /// <summary>Масса: до 1000 г — в граммах, дальше — в килограммах.</summary>
    internal static string Mass(double grams) => grams < 1000 ? Inv($"{grams:F2} г") : Inv($"{grams / 1000:F3} кг");

    internal static string Point((double X, double Y, double Z) p) => Inv($"({p.X:F2}, {p.Y:F2}, {p.Z:F2})");

    internal static string Size(BoundingBox b) =>
        Inv($"{b.SizeX:F2} × {b.SizeY:F2} × {b.SizeZ:F2} мм от {Point((b.MinX, b.MinY, b.MinZ))} до {Point((b.MaxX, b.MaxY, b.MaxZ))}");

    internal static string Inv(FormattableString text) => FormattableString.Invariant(text);

    private static string Types(IReadOnlyDictionary<string, int> counts) => counts.Count == 0 ? ""
        : " (" + string.Join(", ", counts.OrderByDescending(c => c.Value).Select(c => $"{c.Key} {c.Value}")) + ")";

    /// <summary>«v1 = 5» или «v1 = 10 (= width*2)», если выражение не само число.</summary>
    private static string Value(ModelDescription.Parameter p)
    {
        string value = Inv($"{p.Value:0.####}");
        return p.Expression.Trim() == value ? $"{p.Name} = {value}" : $"{p.Name} = {value} (= {p.Expression})";
    }
}
