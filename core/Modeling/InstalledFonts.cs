/*
 * Returns a warning text when a font name matches no installed font, and null otherwise. The known
 * names are gathered once, lazily, from font files in the system and user folders and, on Windows,
 * from the registry font list. Every name is normalised by Key.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Предупреждение, если шрифта нет и КОМПАС подставит другой.</summary>
public static class InstalledFonts
{
    private static readonly Lazy<string[]> Known = new(() =>
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var names = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts", home + "/.fonts", home + "/.local/share/fonts" }
            .Where(Directory.Exists).SelectMany(f => Directory.EnumerateFiles(f, "*.*", SearchOption.AllDirectories))
            .Where(f => Path.GetExtension(f).ToLowerInvariant() is ".ttf" or ".otf" or ".ttc" or ".shx").Select(Path.GetFileNameWithoutExtension);
        if (OperatingSystem.IsWindows())
            names = names.Concat(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts")?.GetValueNames() ?? []);
        return [.. names.Select(Key!)];
    });

    public static string? Warn(string? fontName) =>
        string.IsNullOrWhiteSpace(fontName) || Known.Value.Any(k => k.StartsWith(Key(fontName), StringComparison.Ordinal)) ? null
            : $"⚠ Шрифт «{fontName.Trim()}» не найден среди установленных: КОМПАС подставит другой, и замер не совпадёт с построением";

    private static string Key(string name) => new([.. name.ToLowerInvariant().Where(char.IsLetterOrDigit)]);
}
