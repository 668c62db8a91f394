/*
 * Turns a requested section list into flags and renders a ModelDescription, a selection, and
 * single faces or edges as Russian text with invariant number formatting. ParseSections decides
 * what is asked for. Render then prints whatever the description holds, mostly treating null as
 * not read. The formatting helpers are shared with the other text renderers through using static.
 */
using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Query;

/// <summary>Разделы осмотра и их текст: мм, г (от 1000 г — кг).</summary>
public static class InspectionText
{
    /// <summary>Разделы describe_model; Components, Mates, Embodiments — только у сборки.</summary>
    [Flags]
    public enum ModelSections
    {
        Box = 1, Mass = 2, Bodies = 4, Topology = 8, Tree = 16, Variables = 32,
        Components = 64, Mates = 128, Embodiments = 256, Errors = 512, Selection = 1024, Appearance = 2048,
    }

    public static ModelSections ParseSections(string? sections)
    {
        // No list means every flag from Box to Errors, whose values add up to 1023. Selection and
        // Appearance must therefore be named explicitly.
        if (string.IsNullOrWhiteSpace(sections)) return (ModelSections)1023;
        // Entries are trimmed, empty ones are dropped, and the rest are matched case-insensitively
        // and OR-ed: «mass, tree» gives Mass | Tree = 18. An entry starting with a digit is
        // rejected, since Enum.TryParse would accept numbers. A string of only commas yields no
        // sections.
        var result = sections.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Aggregate((ModelSections)0, (r, w) =>
            r | (char.IsLetter(w[0]) && Enum.TryParse(w, true, out ModelSections s) ? s : throw new ArgumentException($"Неизвестный раздел '{w}'. Допустимо: "
                + string.Join(", ", Enum.GetNames<ModelSections>().Select(n => n.ToLowerInvariant())) + ".")));
        // a failed node may split the part, so errors come with bodies and mass
        return result.HasFlag(ModelSections.Errors) ? result | ModelSections.Bodies | ModelSections.Mass : result;
    }

    public static string Render(ModelDescription d, ModelSections sections)
    {
        List<string> lines = [$"{(d.IsAssembly ? "Сборка" : "Деталь")} «{d.Name}»"];
        // Writes nothing for a null section. Otherwise it writes a title with the count, or the
        // none text if one is given and the list is empty, then one indented line per item.
        void Add<T>(IReadOnlyList<T>? items, string title, Func<T, string> line, string? none = null)
        {
            if (items is null) return;
            lines.Add(items.Count == 0 && none is not null ? none : $"{title} {items.Count}");
            lines.AddRange(items.Select(x => "  " + line(x)));
        }
        if (d.NeedsRebuild) lines.Add("⚠ needsRebuild: модель ждёт пересборки — числа ниже до правок (вызовите rebuild).");
        // Box is the one section also gated by its flag. A requested box with no bodies therefore
        // reads as «тел нет».
        if (sections.HasFlag(ModelSections.Box)) lines.Add("Габарит: " + (d.Box is { } b ? Size(b) : "тел нет"));
        if (d.Mass is { } m)
            lines.Add(Inv($"Масса: {Mass(m.Mass)} при плотности {m.Density:0.###} г/см³; объём {m.Volume:F2} мм³, площадь {m.Area:F2} мм², центр масс {Point(m.Centre)} мм"));
        Add(d.Bodies, "Тела:", x => Inv($"[{x.Index}] {x.Name}: объём {x.Volume:F2} мм³, габарит {Size(x.Box)}"));
        // After the totals, type counts are listed from most to least frequent.
        if (d.FaceTypes is { } faces && d.EdgeTypes is { } edges)
            lines.Add($"Топология: граней {faces.Values.Sum()}{Types(faces)}, рёбер {edges.Values.Sum()}{Types(edges)}");
        Add(d.Tree, "Дерево: узлов", n => $"[{n.Index}] {n.Name}{(n.Excluded ? " (исключён)" : "")}{(n.Error.Length > 0 ? " ⚠ ошибка" : "")}"
            + (n.Parameters.Length > 0 ? ": " + string.Join("; ", n.Parameters.Select(p => $"{p.Note} {Value(p)}")) : ""));
        Add(d.Variables, "Переменные:", v => Value(v) + (v.Note.Length > 0 ? " — " + v.Note : ""));
        Add(d.Errors, "Узлы в ошибке:", n => $"[{n.Index}] {n.Name}: {n.Error}", "Узлов в ошибке нет");
        Add(d.Components, "Компоненты:", c => Inv($"[{c.Index}] {c.Name}: origin {Point(c.Origin)} мм, rx {c.Rx:0.##}°, ry {c.Ry:0.##}°, rz {c.Rz:0.##}°"));
        Add(d.Mates, "Сопряжения:", x => $"[{x.Index}] {x.Type}: {x.Objects}");
        Add(d.Embodiments, "Исполнения:", e => $"[{e.Index}] {e.Marking}{(e.Current ? " (текущее)" : "")}"
            + (e.Box is { } eb ? ", габарит " + Size(eb) : "") + (e.Mass is { } g ? ", масса " + Mass(g) : ""));
        return string.Join("\n", lines);
    }

    public static string RenderSelection(SelectionSnapshot selection) => selection.Items.Count == 0
        ? "Выделено: ничего (человек в окне ничего не выделил)."
        : $"Выделено: {selection.Items.Count}\n" + string.Join("\n", selection.Items.Select(i => "  " + i));

    public static string FaceSummary(FaceDetail face) => Inv($"Грань [{face.Index}]: {face.Type}, площадь {face.Area:F2} мм², рёбер {face.EdgeCount}");

    /// <summary>
    /// Convexity and the faces angle are appended only when convexity is set, which requires at
    /// least two adjacent faces.
    /// </summary>
    public static string EdgeSummary(EdgeDetail edge) => Inv($"Ребро [{edge.Index}]: {edge.Type}, длина {edge.Length:F2} мм")
        + (edge.Convexity is null ? "" : Inv($", {edge.Convexity} {edge.FacesAngle:F1}°"));

    /// <summary>
    /// Returns an empty string unless both radius and centre are known, so callers can append it
    /// unconditionally.
    /// </summary>
    public static string EdgeCircular(EdgeDetail edge) => edge.Radius is { } r && edge.Center is { } c ? Inv($", радиус {r:F2} мм, центр {Point(c)}") : "";

    /// <summary>
    /// Example: 999.5 g prints as «999.50 г», and 2500 g prints as «2.500 кг».
    /// </summary>
    internal static string Mass(double grams) => grams < 1000 ? Inv($"{grams:F2} г") : Inv($"{grams / 1000:F3} кг");

    internal static string Point((double X, double Y, double Z) p) => Inv($"({p.X:F2}, {p.Y:F2}, {p.Z:F2})");

    internal static string Size(BoundingBox b) =>
        Inv($"{b.SizeX:F2} × {b.SizeY:F2} × {b.SizeZ:F2} мм от {Point((b.MinX, b.MinY, b.MinZ))} до {Point((b.MaxX, b.MaxY, b.MaxZ))}");

    internal static string Inv(FormattableString text) => FormattableString.Invariant(text);

    private static string Types(IReadOnlyDictionary<string, int> counts) => counts.Count == 0 ? ""
        : " (" + string.Join(", ", counts.OrderByDescending(c => c.Value).Select(c => $"{c.Key} {c.Value}")) + ")";

    // «v1 = 5», or «v1 = 10 (= width*2)» where the expression is not the number itself
    private static string Value(ModelDescription.Parameter p) => Inv($"{p.Value:0.####}") is var v && p.Expression.Trim() == v
        ? $"{p.Name} = {v}" : $"{p.Name} = {v} (= {p.Expression})";
}
