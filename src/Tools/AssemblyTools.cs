/*
 * Exposes assembly editing and inspection as MCP server tools: inserting components, adding mates,
 * fixing, deleting, converting points between coordinate systems and checking two components for
 * interference. Each tool first awaits the shared KompasSession connection, then validates or
 * parses its string and optional arguments, delegates the work to AssemblyService, and builds a
 * Russian-language result message from the returned record. The tools that change the model pass
 * that message through AutoValidation.AnnotateAsync. The read-only tools return their text
 * directly. Bad argument combinations are rejected with ArgumentException before the service is
 * called.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Assemblies;
using Kompas.Mcp.Core.Validation;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// The three dependencies arrive through the primary constructor and are shared by every tool
/// method; the class holds no other state.
/// </summary>
[McpServerToolType]
public sealed class AssemblyTools(
    KompasSession session,
    AssemblyService assembly,
    AutoValidation autoValidation)
{
    /// <summary>
    /// Returns a one-line summary that echoes the requested origin and, when present, the rotation
    /// and marking. The name and index come from the service result, not from the arguments.
    /// </summary>
    [McpServerTool(Name = "assembly_add_component", ReadOnly = false, Destructive = false, OpenWorld = false), Description(
        "Вставить компонент из сохранённого файла (.m3d/.a3d) в активную сборку. x,y,z — origin в " +
        "мировой СК сборки, мм; rx→ry→rz — повороты в градусах вокруг собственных осей компонента " +
        "(help(topic=\"assembly-mates\")). Возвращает индекс и имя. Ловушка: без embodiment встаёт " +
        "БАЗОВОЕ исполнение, а не сохранённое текущим — help(topic=\"embodiments\").")]
    public async Task<string> AddComponent(
        [Description("Путь к файлу компонента (.m3d/.a3d)")] string filePath,
        [Description("X origin, мм")] double x = 0,
        [Description("Y origin, мм")] double y = 0,
        [Description("Z origin, мм")] double z = 0,
        [Description("Поворот вокруг оси X компонента, град (первым)")] double rx = 0,
        [Description("Поворот вокруг оси Y, град (после rx)")] double ry = 0,
        [Description("Поворот вокруг оси Z, град (после ry)")] double rz = 0,
        [Description("Исполнение источника: обозначение («L500») или индекс")]
        string? embodiment = null)
    {
        // Every tool awaits the connection before its first service call, so each tool can be
        // called on its own without a separate connect step.
        await session.ConnectAsync();
        var added = await assembly.AddComponentAsync(filePath, x, y, z, rx, ry, rz, embodiment);
        // The rotation clause is omitted only when all three angles are exactly zero. For example,
        // rx=0, ry=90, rz=0 still prints "(0°, 90°, 0°)".
        var rotation = rx == 0 && ry == 0 && rz == 0 ? "" : $", поворот ({rx}°, {ry}°, {rz}°)";
        // A null, empty or whitespace-only marking from the service adds nothing to the message.
        var marking = string.IsNullOrWhiteSpace(added.Marking) ? "" : ", обозначение «" + added.Marking + "»";
        return await autoValidation.AnnotateAsync(
            $"Компонент '{added.Name}' вставлен в сборку, индекс {added.Index}, позиция ({x}, {y}, {z}){rotation}{marking}.");
    }

    /// <summary>
    /// Each side is built by BuildSide before the service is called. A malformed side therefore
    /// throws without touching the assembly, and the reply reports the service's description of
    /// what each side resolved to.
    /// </summary>
    [McpServerTool(Name = "assembly_add_mate", ReadOnly = false, Destructive = false, OpenWorld = false), Description(
        "Сопряжение двух компонентов активной сборки (или компонента со сборкой). Каждая сторона — " +
        "одно из: faceIndexN+componentIndexN (надёжнее) | мировая точка xN,yN,zN в середине грани | " +
        "objectN. Решатель двигает любой незакреплённый компонент — базовый фиксируйте " +
        "assembly_fix_component ДО сопряжения. Ответ называет найденное по сторонам и индекс " +
        "сопряжения — help(topic=\"assembly-mates\").")]
    public async Task<string> AddMate(
        [Description("coincidence | distance (value мм) | concentric | parallel | perpendicular | " +
                     "angle (value град, строго между 0 и 180) | tangency")]
        string mateType,
        [Description("X точки на грани стороны 1, мм")] double? x1 = null,
        [Description("Y точки стороны 1, мм")] double? y1 = null,
        [Description("Z точки стороны 1, мм")] double? z1 = null,
        [Description("X точки на грани стороны 2, мм")] double? x2 = null,
        [Description("Y точки стороны 2, мм")] double? y2 = null,
        [Description("Z точки стороны 2, мм")] double? z2 = null,
        [Description("Зазор, мм (distance) или угол, град (angle)")] double value = 0,
        [Description("Переворот компонента, не сторона зазора: closest (умолч.) | same | opposite (180°)")]
        string? orientation = null,
        [Description("Индекс грани из list_faces(component=componentIndex1)")] int? faceIndex1 = null,
        [Description("Индекс компонента стороны 1 (describe_model sections=components)")]
        int? componentIndex1 = null,
        [Description("Индекс грани из list_faces(component=componentIndex2)")] int? faceIndex2 = null,
        [Description("Индекс компонента стороны 2")] int? componentIndex2 = null,
        [Description("Датум стороны 1: plane_xy | plane_xz | plane_yz | axis_x | axis_y | axis_z | origin; " +
                     "у componentIndex1, без него — у самой сборки")]
        string? object1 = null,
        [Description("Датум стороны 2 (те же значения)")] string? object2 = null)
    {
        await session.ConnectAsync();
        // Both parses run before BuildSide and before the service call, so an unknown mate type or
        // orientation fails first.
        var type = Mates.Parse(mateType);
        var alignment = Mates.ParseAlignment(orientation);
        var side1 = BuildSide(x1, y1, z1, faceIndex1, componentIndex1, object1, "1");
        var side2 = BuildSide(x2, y2, z2, faceIndex2, componentIndex2, object2, "2");
        var added = await assembly.AddMateAsync(type, side1, side2, value, alignment);
        // The value is reported only for mate types that take one, with the unit from
        // Mates.ValueUnit. For other types a passed value is still forwarded to the service but
        // left out of the message.
        var gap = Mates.RequiresValue(type) ? $", значение {value} {Mates.ValueUnit(type)}" : "";
        // The default Closest alignment is not mentioned; any other alignment is printed by its
        // enum name.
        var flip = alignment == MateAlignment.Closest ? "" : $", ориентация {alignment}";
        // A negative index from the service means no mate index is reported, so the sentence is
        // dropped rather than printing a negative number.
        var indexNote = added.Index >= 0 ? $" Индекс сопряжения: {added.Index}." : "";
        return await autoValidation.AnnotateAsync(
            $"Сопряжение '{type}'{gap}{flip} наложено (valid={added.Valid}).{indexNote} " +
            $"Сторона 1 → {added.Side1}; сторона 2 → {added.Side2}.");
    }

    /// <summary>
    /// Read-only, so its reply is not annotated. It is the only tool formatted through Inv, so
    /// coordinates always use a dot as the decimal separator.
    /// </summary>
    [McpServerTool(Name = "assembly_transform_point", ReadOnly = true, OpenWorld = false)]
    [Description(
        "Перевести точку между локальной СК компонента и мировой СК сборки (поворот и origin учтены). " +
        "Координаты list_faces/list_edges(component=N) — локальные.")]
    public async Task<string> TransformPoint(
        [Description("Индекс компонента (describe_model sections=components)")] int componentIndex,
        [Description("X, мм")] double x,
        [Description("Y, мм")] double y,
        [Description("Z, мм")] double z,
        [Description("world (умолч., из компонента в мировую) | local (обратно)")]
        string to = "world")
    {
        await session.ConnectAsync();
        // The direction is parsed before the service call, so an unknown direction throws without
        // a round trip.
        var toWorld = ParseDirection(to);
        var point = await assembly.TransformPointAsync(componentIndex, x, y, z, toWorld);
        // The labels swap with the direction: toWorld=false reads "from the world system to
        // component [N]".
        var from = toWorld ? $"компонента [{componentIndex}]" : "мировая система сборки";
        var dest = toWorld ? "мировая система сборки" : $"компонент [{componentIndex}]";
        return Inv(
            $"Точка ({x}, {y}, {z}) в системе {from} → ({point.X:F3}, {point.Y:F3}, {point.Z:F3}), {dest}.");
    }

    /// <summary>
    /// Matching is case-insensitive and trims spaces, and null or empty counts as world. For
    /// example, " To_World " becomes "to_world" and yields true, while "global" throws.
    /// </summary>
    private static bool ParseDirection(string to) => (to ?? "").Trim().ToLowerInvariant() switch
    {
        "world" or "toworld" or "to_world" or "" => true,
        "local" or "tolocal" or "to_local" => false,
        _ => throw new ArgumentException(
            $"Неизвестное направление перевода '{to}'. Допустимо: world | local."),
    };

    [McpServerTool(Name = "assembly_fix_component", ReadOnly = false, Destructive = false, Idempotent = true,
        OpenWorld = false), Description(
        "Зафиксировать или расфиксировать компонент сборки. Первый компонент автоматически НЕ " +
        "фиксируется — базовый фиксируйте сразу после вставки " +
        "(help(topic=\"assembly-mates\")).")]
    public async Task<string> FixComponent(
        [Description("Индекс компонента (describe_model sections=components)")] int componentIndex,
        [Description("true — зафиксировать, false — расфиксировать")]
        bool fixedState = true)
    {
        await session.ConnectAsync();
        // The message uses the name and index returned by the service rather than the
        // componentIndex argument.
        var r = await assembly.SetComponentFixedAsync(componentIndex, fixedState);
        var state = fixedState ? "зафиксирован" : "расфиксирован";
        // RebuildNote appends a warning only when the service reports the rebuild as not done.
        return await autoValidation.AnnotateAsync($"Компонент '{r.Name}' [{r.Index}] {state}.{RebuildNote(r)}");
    }

    [McpServerTool(Name = "assembly_delete", ReadOnly = false, Destructive = true, OpenWorld = false), Description(
        "Удалить компонент (с опирающимися на него сопряжениями) или сопряжение активной сборки. " +
        "Индексы после удаления сдвигаются — удаляйте от больших к меньшим.")]
    public async Task<string> Delete(
        [Description("component | mate")] string target,
        [Description("Индекс: describe_model sections=components | sections=mates " +
                     "(или ответ assembly_add_mate)")]
        int index)
    {
        await session.ConnectAsync();
        var what = AssemblyDeleteTargets.Parse(target);
        // Parsing happens first, so an unknown target throws before anything is deleted. Any value
        // other than Component is routed to DeleteMateAsync.
        var r = what == AssemblyDeleteTarget.Component
            ? await assembly.DeleteComponentAsync(index)
            : await assembly.DeleteMateAsync(index);
        var label = what == AssemblyDeleteTarget.Component ? "Компонент удалён" : "Сопряжение удалено";
        // The cascade note is added before the rebuild note, and it is empty for mate deletions.
        return await autoValidation.AnnotateAsync($"{label}: '{r.Name}' [{r.Index}].{CascadeNote(what, r)}{RebuildNote(r)}");
    }

    /// <summary>
    /// Read-only; the reply is composed here without AutoValidation. A gap of null, zero or below
    /// is not asked about in the "nothing closer" sentence.
    /// </summary>
    [McpServerTool(Name = "assembly_check_interference", ReadOnly = true, OpenWorld = false), Description(
        "Проверить два компонента сборки: взаимопроникновение (объём, мм³) | касание | нет. " +
        "Единственный способ увидеть налезание: сопряжения остаются valid, а measure даёт 0 и при " +
        "касании — help(topic=\"measuring\").")]
    public async Task<string> CheckInterference(
        [Description("Индекс первого компонента (describe_model sections=components)")] int componentIndex1,
        [Description("Индекс второго компонента")] int componentIndex2,
        [Description("Искать ещё и зазор меньше этого значения, мм (v25): ответ даст зазор и его точки")]
        double? gap = null)
    {
        await session.ConnectAsync();
        var r = await assembly.CheckInterferenceAsync(componentIndex1, componentIndex2, gap);

        // The body-pair count is shown unless both components have exactly one body. For example,
        // Bodies1=2 and Bodies2=3 prints the service's BodyPairs followed by "2×3".
        var counts = r.Bodies1 == 1 && r.Bodies2 == 1
            ? ""
            : $" (проверено пар тел: {r.BodyPairs} — {r.Bodies1}×{r.Bodies2})";
        // The advice to separate the parts appears only for interpenetration, not for touching.
        var verdict = r.Interpenetrates
            ? " Детали занимают общий объём — при сборке в металле это невозможно; разведите их " +
              "сопряжением distance или измените геометрию."
            : "";
        // Both clearance points must be present to print the gap line; if only one is set, the
        // line is left out.
        var gapLine = r.ClearancePoint1 is { } p1 && r.ClearancePoint2 is { } p2
            ? $" Зазор измерен между ({p1.X:0.###}; {p1.Y:0.###}; {p1.Z:0.###}) и " +
              $"({p2.X:0.###}; {p2.Y:0.###}; {p2.Z:0.###})."
            : "";
        // "Nothing closer than gap" is said only when a positive gap was requested, no clearance
        // came back, and the parts neither interpenetrate nor touch. With gap=0.5 and all three
        // false, it prints "Ничего ближе 0.5 мм не найдено." in the current culture's format.
        var none = gap is > 0 && r.Clearance is null && !r.Interpenetrates && !r.Touches
            ? $" Ничего ближе {gap.Value:0.###} мм не найдено."
            : "";
        return $"'{r.Name1}' [{r.Component1}] ↔ '{r.Name2}' [{r.Component2}]: {r.Verdict}{counts}.{verdict}{gapLine}{none} " +
               $"Проверено: {r.Source}.";
    }

    /// <summary>
    /// Слово про каскад — только когда удаляли компонент. Если число снятых сопряжений
    /// не прочитали, «ничего не задело» не говорим.
    /// </summary>
    private static string CascadeNote(AssemblyDeleteTarget what, AssemblyObjectRef r)
    {
        if (what != AssemblyDeleteTarget.Component) return "";
        // A null RemovedMates means the count could not be read, which is kept distinct from zero.
        if (r.RemovedMates is not { } removed)
            return " Сколько сопряжений ушло вместе с ним — прочитать не удалось; " +
                   "сверьтесь с describe_model(sections=mates).";
        if (removed == 0) return " Сопряжений это не задело.";
        return $" Вместе с ним удалено сопряжений: {removed} — индексы оставшихся сдвинулись, " +
               "перечитайте их через describe_model(sections=mates).";
    }

    /// <summary>
    /// Сторона сопряжения — ровно одна из трёх ссылок (<see cref="MateSide"/>); полной
    /// тройки координат без грани и датума достаточно, чтобы отличить точку. Здесь
    /// же правило «половина тройки — ошибка»: три независимых значения нельзя
    /// молча доопределить нулями.
    /// </summary>
    private static MateSide BuildSide(double? x, double? y, double? z,
        int? faceIndex, int? componentIndex, string? datum, string side)
    {
        // Counts how many coordinates were given. For example, x and y set with z null gives
        // coords=2, which throws below; all three set makes hasPoint true.
        var coords = (x is not null ? 1 : 0) + (y is not null ? 1 : 0) + (z is not null ? 1 : 0);
        var hasPoint = coords == 3;
        if (coords > 0 && coords < 3)
            throw new ArgumentException(
                $"Точка {side} задана не полностью: нужны все три координаты x{side}, y{side}, z{side}.");
        // A datum is checked first and excludes a point and a face index. componentIndex is passed
        // along as is, possibly null, so a datum alone is not an error.
        if (!string.IsNullOrWhiteSpace(datum))
        {
            if (hasPoint || faceIndex is not null)
                throw new ArgumentException(
                    $"Сторона {side} задана дважды: object{side} исключает точку и faceIndex{side}.");
            // MateDatums.Parse decides which datum names are accepted; an unknown name fails
            // there.
            return MateSide.OnDatum(MateDatums.Parse(datum), componentIndex);
        }
        // With no face index, the only remaining valid form is a complete point.
        if (faceIndex is null)
        {
            // Компонент без грани — ошибка, а не молча игнорируемое значение.
            if (componentIndex is not null)
                throw new ArgumentException(
                    $"componentIndex{side} задан без faceIndex{side}: компонент нужен, чтобы понять, " +
                    $"из чьего списка взят индекс грани. Передайте faceIndex{side} " +
                    "(из list_faces(component=…)) либо укажите точку.");
            if (!hasPoint)
                throw new ArgumentException(
                    $"Не задана сторона {side}: передайте faceIndex{side} + componentIndex{side} " +
                    $"(надёжнее — индексы из list_faces(component=…)), точку x{side}, y{side}, z{side} " +
                    $"в СЕРЕДИНЕ грани либо вспомогательный объект object{side} (plane_xy | plane_xz | plane_yz | axis_x | axis_y | axis_z | origin).");
            // The null-forgiving operators hold because hasPoint is true here, which means all
            // three values were checked as non-null.
            return MateSide.AtPoint(x!.Value, y!.Value, z!.Value);
        }
        // Reaching here means faceIndex is set, so a full point as well is a double specification.
        if (hasPoint)
            throw new ArgumentException(
                $"Грань {side} задана дважды: оставьте либо faceIndex{side}, либо точку x{side}, y{side}, z{side}.");
        if (componentIndex is null)
            throw new ArgumentException(
                $"faceIndex{side} задан без componentIndex{side}: индексы граней нумеруются ВНУТРИ " +
                $"компонента, и без номера компонента неизвестно, чья это грань (describe_model sections=components).");
        // A face side needs both indexes because face indexes are numbered within a component.
        return MateSide.OnFace(componentIndex.Value, faceIndex.Value);
    }

    /// <summary>
    /// Formats interpolated values with the invariant culture instead of the current one.
    /// </summary>
    private static string Inv(FormattableString fs) => FormattableString.Invariant(fs);

    /// <summary>
    /// The text is empty when Rebuilt is true, so callers can append it unconditionally.
    /// </summary>
    private static string RebuildNote(AssemblyObjectRef r) =>
        !r.Rebuilt ? " RebuildModel вернул FALSE — вызовите rebuild." : "";
}
