namespace Kompas.Mcp.Core.Conversion;

/// <summary>Разбор и названия форматов экспорта 3D-моделей.</summary>
public static class ModelExportFormats
{
    private const string Words = "step | ap203 | ap214 | ap242 | stl";

    /// <summary>Формат по слову инструмента; <c>auto</c> — по расширению <paramref name="path"/>. Просто step — AP214.</summary>
    public static ModelExportFormat Parse(string format, string path) => (format ?? "").Trim().ToLowerInvariant() switch
    {
        "" or "auto" => Path.GetExtension(path ?? "").ToLowerInvariant() switch
        {
            ".step" or ".stp" => ModelExportFormat.Ap214,
            ".stl" => ModelExportFormat.Stl,
            var ext => throw new ArgumentException($"Формат по расширению '{ext}' не определить — задайте format: {Words}."),
        },
        "step" or "ap214" => ModelExportFormat.Ap214,
        "ap203" => ModelExportFormat.Ap203,
        "ap242" => ModelExportFormat.Ap242,
        "stl" => ModelExportFormat.Stl,
        _ => throw new ArgumentException($"Неизвестный формат '{format}'. Допустимо: auto | {Words}."),
    };

    /// <summary>Название формата для ответа.</summary>
    public static string Describe(ModelExportFormat format) => format == ModelExportFormat.Stl ? "STL" : "STEP " + format.ToString().ToUpperInvariant();

    /// <summary>Формат — сетка треугольников, а не точная геометрия.</summary>
    public static bool IsMesh(ModelExportFormat format) => format == ModelExportFormat.Stl;
}
