namespace Kompas.Mcp.Core.Modeling;

/// <summary>Шрифты системы: предупреждение, если названного нет и КОМПАС подставит другой.</summary>
public static class InstalledFonts
{
    // Имена без пробелов, дефисов и подчёркиваний, в нижнем регистре: файлы шрифтов и имена из реестра Windows.
    private static readonly Lazy<string[]> Known = new(() =>
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string[] folders = [Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts",
            Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"), "/Library/Fonts", "/System/Library/Fonts"];
        var names = folders.Where(f => f.Length > 0 && Directory.Exists(f))
            .SelectMany(f => Directory.EnumerateFiles(f, "*.*", SearchOption.AllDirectories))
            .Where(f => Path.GetExtension(f).ToLowerInvariant() is ".ttf" or ".otf" or ".ttc" or ".shx")
            .Select(Path.GetFileNameWithoutExtension);
        if (OperatingSystem.IsWindows())
            names = names.Concat(
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts")?.GetValueNames() ?? []);
        return [.. names.Select(Key!)];
    });

    /// <summary>Текст предупреждения или <c>null</c>, если шрифт установлен или не назван.</summary>
    public static string? Warn(string? fontName)
    {
        if (string.IsNullOrWhiteSpace(fontName)) return null;
        string key = Key(fontName);
        return Known.Value.Any(k => k.StartsWith(key, StringComparison.Ordinal))
            ? null
            : $"⚠ Шрифт «{fontName.Trim()}» не найден среди установленных: КОМПАС подставит другой, и замер не совпадёт с построением";
    }

    private static string Key(string name) =>
        new([.. name.ToLowerInvariant().Where(char.IsLetterOrDigit)]);
}
