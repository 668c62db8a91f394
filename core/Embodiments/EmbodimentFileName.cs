namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Имя файла для выгрузки одного исполнения из многих.</summary>
public static class EmbodimentFileName
{
    // Windows' forbidden characters on every OS, so the files carry over
    private static readonly char[] Forbidden = [.. "<>:\"/\\|?*", .. Path.GetInvalidFileNameChars()];

    /// <summary>part.step → part_01.step; занятое в taken (без учёта регистра) получает _2, _3…; итог заносится в taken.</summary>
    public static string ForEmbodiment(string path, EmbodimentInfo embodiment, HashSet<string> taken)
    {
        var suffix = new[] { embodiment.Number, embodiment.FullMarking, embodiment.Index.ToString() }.First(s => !string.IsNullOrWhiteSpace(s)).Trim();
        var stem = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path) + "_"
            + string.Concat(suffix.Select(c => Forbidden.Contains(c) || char.IsControl(c) ? '_' : c)));
        var ext = Path.GetExtension(path);
        var result = stem + ext;
        for (var n = 2; !taken.Add(result); n++) result = $"{stem}_{n}{ext}";
        return result;
    }
}
