namespace Kompas.Mcp.Core.Drawings;

/// <summary>Осмотр объектов активного чертежа или фрагмента.</summary>
public sealed class Drawing2dService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Объекты типа kind (all — все) на виде viewNumber (null — на всех), подробно не больше limit.</summary>
    public Task<DrawingObjectsReport> DescribeActiveAsync(string kind, int? viewNumber, int limit, CancellationToken ct) =>
        throw new NotImplementedException();
}
