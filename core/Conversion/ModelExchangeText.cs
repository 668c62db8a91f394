using Kompas.Mcp.Core.Appearance;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>Тексты ответов импорта и экспорта моделей.</summary>
public static class ModelExchangeText
{
    /// <summary>Что из оформления модели формат потеряет; пусто — ничего.</summary>
    public static string AppearanceLoss(ModelAppearance appearance, ModelExportFormat format) =>
        throw new NotImplementedException();

    /// <summary>Что легло в свежезаписанный файл, по диску: у STL — треугольники, у STEP — цвета.</summary>
    public static string MeshFacts(string path, ModelExportFormat format) => throw new NotImplementedException();

    /// <summary>Примечание о переключении сборки на файлы компонентов; пусто — нечего сказать.</summary>
    public static string ComponentSwitchNote(bool canClose, bool createComponentFiles, SideFiles side) =>
        throw new NotImplementedException();

    /// <summary>Предупреждение, если файлы компонентов просили, а записано их меньше, чем компонентов.</summary>
    public static string MissingComponentFiles(bool createComponentFiles, SideFiles side, int? components) =>
        throw new NotImplementedException();

    /// <summary>Примечание для STL/OBJ: модель пришла сеткой, а не телом; пусто для остальных.</summary>
    public static string MeshImportNote(ModelImportFormat format, string path) =>
        format is ModelImportFormat.Stl or ModelImportFormat.Obj
            ? $"⚠ {Path.GetFileName(path)} пришёл сеткой треугольников, не телом: операции над гранями и рёбрами "
              + "к нему неприменимы — help(topic=\"model-exchange\")."
            : "";
}
