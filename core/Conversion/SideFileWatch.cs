namespace Kompas.Mcp.Core.Conversion;

/// <summary>
/// Снимок папки исходника до конвертации: по нему видно, какие файлы конвертер записал рядом.
/// </summary>
public sealed class SideFileWatch
{
    private readonly string _source;
    private readonly string? _folder;
    private readonly Dictionary<string, DateTime> _before;

    private SideFileWatch(string source, string? folder, Dictionary<string, DateTime> before)
        => (_source, _folder, _before) = (source, folder, before);

    /// <summary>Снимает метки времени файлов в папке исходника.</summary>
    public static SideFileWatch Take(string path)
    {
        var source = Path.GetFullPath(path);
        var folder = Path.GetDirectoryName(source);
        return new SideFileWatch(source, folder, Scan(folder));
    }

    /// <summary>Файлы, появившиеся или переписанные после снимка (сам исходник не в счёт).</summary>
    public SideFiles Detect() => new([.. Scan(_folder)
        .Where(f => f.Key != _source && (!_before.TryGetValue(f.Key, out var time) || time != f.Value))
        .Select(f => f.Key)
        .Order()]);

    // A folder that can't be read counts as empty: the watch only adds notes to the answer.
    private static Dictionary<string, DateTime> Scan(string? folder)
    {
        try
        {
            return folder is not null && Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder).ToDictionary(f => f, File.GetLastWriteTimeUtc)
                : [];
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }
}
