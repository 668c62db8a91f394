using System.Reflection;
using System.Runtime.Loader;

namespace Kompas.Mcp.Core.Interop;

/// <summary>
/// Находит каталог interop-сборок КОМПАС и подгружает их оттуда: Core ссылается на них лишь при компиляции.
/// </summary>
public static class KompasInteropLoader
{
    /// <summary>Настройка: каталог interop-сборок.</summary>
    public const string DirectoryVariable = "KOMPAS_MCP_INTEROP_DIR";

    /// <summary>Interop-сборки, которые ставит КОМПАС.</summary>
    public static readonly string[] AssemblyNames = ["KompasAPI7", "Kompas6API5", "Kompas6Constants"];

    private static readonly object Gate = new();
    private static string? _loadedFrom;

    /// <summary>Каталог interop-сборок: настройка, иначе каталог установки КОМПАС.</summary>
    /// <exception cref="KompasInteropException">Ни там, ни там сборок нет.</exception>
    public static string ResolveDirectory()
    {
        var configured = Environment.GetEnvironmentVariable(DirectoryVariable);
        if (!string.IsNullOrWhiteSpace(configured))
        {
            return HasInterop(configured)
                ? Path.GetFullPath(configured)
                : throw new KompasInteropException(
                    $"В каталоге {DirectoryVariable}={configured} нет interop-сборок КОМПАС ({string.Join(", ", AssemblyNames)}).");
        }

        // Без настройки ищем в каталоге установки: КОМПАС кладёт сборки рядом со своими программами.
        foreach (var root in new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 })
        {
            var ascon = Path.Combine(Environment.GetFolderPath(root), "ASCON");
            if (!Directory.Exists(ascon)) continue;
            foreach (var bin in Directory.EnumerateDirectories(ascon, "Bin", SearchOption.AllDirectories).Order().Reverse())
                if (HasInterop(bin)) return bin;
        }

        throw new KompasInteropException(
            $"Interop-сборки КОМПАС не найдены: КОМПАС-3D не установлен. Укажите каталог с ними в {DirectoryVariable}.");
    }

    /// <summary>
    /// Подгружает interop-сборки из найденного каталога (один раз на процесс); возвращает загруженные. Каталог
    /// проверяется при каждом вызове, чтобы подключение отвечало о нём то же, что состояние.
    /// </summary>
    public static IReadOnlyList<Assembly> EnsureLoaded()
    {
        lock (Gate)
        {
            var directory = ResolveDirectory();
            if (_loadedFrom is null)
            {
                AssemblyLoadContext.Default.Resolving += (context, name) =>
                    AssemblyNames.Contains(name.Name) && File.Exists(Path.Combine(directory, name.Name + ".dll"))
                        ? context.LoadFromAssemblyPath(Path.Combine(directory, name.Name + ".dll"))
                        : null;
                _loadedFrom = directory;
            }

            return [.. AssemblyNames
                .Where(name => File.Exists(Path.Combine(_loadedFrom, name + ".dll")))
                .Select(name => Assembly.Load(new AssemblyName(name)))];
        }
    }

    private static bool HasInterop(string directory) =>
        AssemblyNames.Any(name => File.Exists(Path.Combine(directory, name + ".dll")));
}
