namespace Kompas.Mcp.Core.Conversion;

/// <summary>Снимок папки исходника до конвертации: по нему видно, какие файлы конвертер записал рядом.</summary>
public sealed class SideFileWatch
{
    private readonly string _source;
    private readonly Dictionary<string, DateTime> _before;

    private SideFileWatch(string source) => (_source, _before) = (source, Scan(source));

    /// <summary>Снимает метки времени файлов в папке исходника.</summary>
    public static SideFileWatch Take(string path) => new(Path.GetFullPath(path));

    /// <summary>Файлы, появившиеся или переписанные после снимка (сам исходник не в счёт).</summary>
    public SideFiles Detect() => new([.. Scan(_source)
        .Where(f => f.Key != _source && (!_before.TryGetValue(f.Key, out var time) || time != f.Value))
        .Select(f => f.Key).Order(StringComparer.Ordinal)]);

    // A folder that can't be read counts as empty: the watch only adds notes to the answer.
    private static Dictionary<string, DateTime> Scan(string source)
    {
        try
        {
            return Directory.EnumerateFiles(Path.GetDirectoryName(source)!).ToDictionary(f => f, File.GetLastWriteTimeUtc);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return [];
        }
    }
}
