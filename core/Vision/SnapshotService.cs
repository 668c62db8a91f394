namespace Kompas.Mcp.Core.Vision;

/// <summary>Снимок активной 3D-модели в растр.</summary>
public sealed class SnapshotService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Снимок с ракурса <paramref name="view"/> осью <paramref name="up"/> вверх кадра (up не с Current).</summary>
    /// <param name="resolution">DPI; 0 — экранное.</param>
    /// <param name="grayscale">Оттенки серого вместо цвета.</param>
    /// <param name="saveToFile">Путь копии; null — не сохранять.</param>
    public Task<ModelSnapshot> CaptureActiveModelAsync(
        RasterImageFormat format, int resolution, bool grayscale, string? saveToFile,
        SnapshotView view, SnapshotUp? up, bool hideAuxiliary)
        => throw new NotImplementedException();
}
