using System.Globalization;
using System.Text.RegularExpressions;
using Kompas.Mcp.Core.Appearance;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>Тексты ответов импорта и экспорта моделей.</summary>
public static class ModelExchangeText
{
    /// <summary>Что из оформления модели формат потеряет; пусто — ничего.</summary>
    public static string AppearanceLoss(ModelAppearance a, ModelExportFormat format)
    {
        bool stl = format == ModelExportFormat.Stl, plain = stl || format == ModelExportFormat.Ap203;
        var lost = string.Join(", ", new[]
        {
            plain ? "цвет модели " + a.Color : "",
            plain && a.Objects.Count > 0 ? $"свои цвета тел ({a.Objects.Count})" : "",
            plain && (a.Transparency > 0 || a.Objects.Any(o => o.Transparency > 0)) ? "прозрачность" : "",
            a.HasTextures ? "текстуры" : "",
            a.HasCutouts ? "вырезы" : "",
        }.Where(s => s.Length > 0));
        return lost.Length == 0 ? "" : $"⚠ {ModelExportFormats.Describe(format)} не несёт: {lost} — в файл это не попало.";
    }

    /// <summary>Что легло в свежезаписанный файл, по диску: у STL — треугольники, у STEP — цвета.</summary>
    public static string MeshFacts(string path, ModelExportFormat format)
    {
        try
        {
            if (format != ModelExportFormat.Stl)
            {
                var colours = string.Join(", ", Regex.Matches(File.ReadAllText(path), @"COLOUR_RGB\('[^']*',([\d.eE+-]+),([\d.eE+-]+),([\d.eE+-]+)\)")
                    .Select(m => "#" + string.Concat(m.Groups.Values.Skip(1).Select(g => ((int)Math.Round(double.Parse(g.Value, CultureInfo.InvariantCulture) * 255)).ToString("X2"))))
                    .Distinct());
                return colours.Length > 0 ? ", цвета в файле: " + colours : ", цветов в файле нет";
            }
            var data = File.ReadAllBytes(path);
            // a binary STL is an 80-byte header, the count and 50 bytes per triangle
            long n = data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length ? BitConverter.ToUInt32(data, 80)
                : Regex.Count(System.Text.Encoding.ASCII.GetString(data), @"facet\s+normal", RegexOptions.IgnoreCase);
            return FormattableString.Invariant($", треугольников {n}, {data.Length} байт");
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or FormatException)
        {
            return "";
        }
    }

    /// <summary>Примечание о переключении сборки на файлы компонентов; пусто — нечего сказать.</summary>
    public static string ComponentSwitchNote(bool canClose, bool createComponentFiles, SideFiles side) =>
        !createComponentFiles || side.Files.Count == 0 ? ""
        : canClose ? "Сборка сохранена рядом и ссылается на файлы компонентов: её можно закрыть без потерь."
        : "⚠ Файлы компонентов записаны, а сборка не сохранена — сохраните её (document_save с path).";

    /// <summary>Предупреждение, если файлы компонентов просили, а записано их меньше, чем компонентов.</summary>
    public static string MissingComponentFiles(bool createComponentFiles, SideFiles side, int? components) =>
        createComponentFiles && components is > 0 and var n && side.Files.Count(f => f.EndsWith(".m3d", StringComparison.OrdinalIgnoreCase)) is var m && m < n
            ? $"⚠ Файлов компонентов .m3d записано {m} из {n}: остальные — только внутри сборки."
            : "";

    /// <summary>Примечание для STL/OBJ: модель пришла сеткой, а не телом; пусто для остальных.</summary>
    public static string MeshImportNote(ModelImportFormat format, string path) =>
        format is ModelImportFormat.Stl or ModelImportFormat.Obj
            ? $"⚠ {Path.GetFileName(path)} пришёл сеткой треугольников, не телом: операции над гранями и рёбрами "
              + "к нему неприменимы — help(topic=\"model-exchange\")."
            : "";
}
