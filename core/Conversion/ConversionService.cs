using Kompas.Mcp.Core.Documents;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>
/// Импорт и экспорт 3D-моделей и сетки открытых документов для превью.
/// prepare выполняется на потоке КОМПАС перед сменой активного документа.
/// </summary>
public sealed class ConversionService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Импортирует модель в новый активный документ; true — результат можно закрыть без потерь.</summary>
    public Task<bool> ImportModelAsync(
        string path, ModelImportFormat format, DocumentType type, bool createComponentFiles, Action prepare) =>
        throw new NotImplementedException();

    /// <summary>Записывает активную деталь или сборку в файл.</summary>
    public Task ExportModelAsync(string path, ModelExportFormat format, bool binary) =>
        throw new NotImplementedException();

    /// <summary>Сетки всех открытых деталей и сборок.</summary>
    public Task<OpenMeshes> ExportOpenMeshesAsync(CancellationToken ct) => throw new NotImplementedException();
}
