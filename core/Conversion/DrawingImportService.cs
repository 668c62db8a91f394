using Kompas.Mcp.Core.Documents;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>Импорт плоских чертежей AutoCAD во фрагмент или чертёж КОМПАС.</summary>
public sealed class DrawingImportService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>
    /// Импортирует и сохраняет результат (<paramref name="outputPath"/> или рядом с исходником);
    /// пустой результат — отказ. prepare выполняется на потоке КОМПАС перед сменой активного документа.
    /// </summary>
    public Task<ImportedDrawing> ImportAsync(
        string path, DrawingExchangeFormat format, string? outputPath, DocumentType target, bool open, Action prepare) =>
        throw new NotImplementedException();
}
