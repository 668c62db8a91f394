namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Имя файла для выгрузки одного исполнения из многих.</summary>
public static class EmbodimentFileName
{
    // Characters Windows forbids in file names, kept on every OS so the files carry over.
    private static readonly char[] Forbidden = [.. "<>:\"/\\|?*", .. Path.GetInvalidFileNameChars()];

    /// <summary>
    /// Путь с суффиксом исполнения перед расширением (part.step → part_01.step); при совпадении с уже
    /// занятым в <paramref name="taken"/> (без учёта регистра) добавляется _2, _3…; результат заносится в taken.
    /// </summary>
    public static string ForEmbodiment(string path, EmbodimentInfo embodiment, HashSet<string> taken)
    {
        var suffix = new[] { embodiment.Number, embodiment.FullMarking, embodiment.Index.ToString() }
            .First(s => !string.IsNullOrWhiteSpace(s)).Trim();
        suffix = string.Concat(suffix.Select(c => Forbidden.Contains(c) || char.IsControl(c) ? '_' : c));
        var stem = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path) + "_" + suffix);
        var ext = Path.GetExtension(path);
        var result = stem + ext;
        for (var n = 2; !taken.Add(result); n++) result = $"{stem}_{n}{ext}";
        return result;
    }
}
