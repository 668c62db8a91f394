namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Поиск исполнения по слову инструмента и его подпись в ответах.</summary>
public static class EmbodimentTarget
{
    /// <summary>
    /// Исполнение по полному обозначению, индексу из таблицы или номеру (у варианта — имени); обозначение
    /// проверяется первым, чтобы «02» не приняли за индекс 2.
    /// </summary>
    public static EmbodimentInfo Resolve(IReadOnlyList<EmbodimentInfo> all, string target)
    {
        var text = (target ?? "").Trim();
        var found = Single(all, e => string.Equals(e.FullMarking, text, StringComparison.OrdinalIgnoreCase))
            ?? (int.TryParse(text, out var index) ? all.FirstOrDefault(e => e.Index == index) : null)
            ?? Single(all, e => string.Equals(e.Number, text, StringComparison.OrdinalIgnoreCase));
        return found ?? throw new ArgumentException($"Исполнение «{text}» не найдено или неоднозначно. {Available(all)}");
    }

    private static EmbodimentInfo? Single(IReadOnlyList<EmbodimentInfo> all, Func<EmbodimentInfo, bool> match)
    {
        var hits = all.Where(match).Take(2).ToList();
        return hits.Count == 1 ? hits[0] : null;
    }

    /// <summary>Подпись исполнения: номер (или обозначение) в кавычках и вид, если он не обычный.</summary>
    public static string Label(EmbodimentInfo? embodiment) => embodiment switch
    {
        null => "неизвестно",
        { Kind: EmbodimentKind.Variant } e => $"вариант «{e.Number}»",
        var e => $"«{(e.Number.Length > 0 ? e.Number : e.FullMarking)}»"
                 + (e.Kind == EmbodimentKind.Mirror ? " (зеркальное)" : ""),
    };

    /// <summary>Перечень исполнений с индексами — чем можно адресовать target.</summary>
    public static string Available(IReadOnlyList<EmbodimentInfo> all) => all.Count == 0
        ? "Исполнений нет."
        : "Исполнения: " + string.Join(", ", all.Select(e => $"[{e.Index}] {Label(e)}")) + ".";
}
