using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Query;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Host.Resources;

/// <summary>
/// Ресурсы активной сессии КОМПАС — для читающего стороннего клиента.
/// Агент берёт состояние модели инструментом <c>describe_model</c>. Чтение не меняет документ;
/// каждое чтение заново считает массу и сводку модели.
/// </summary>
[McpServerResourceType]
public sealed class ActiveModelResources
{
    private readonly KompasSession _session;
    private readonly ModelInspectionService _inspection;

    /// <summary>Префикс ресурсов активной модели.</summary>
    public const string ActivePrefix = "kompas://active/";

    /// <summary>Текст ресурса, пока КОМПАС не подключён.</summary>
    public const string NotConnectedText = "КОМПАС не подключён — вызовите kompas_connect.";

    /// <param name="session">Сессия КОМПАС.</param>
    /// <param name="inspection">Осмотр модели.</param>
    public ActiveModelResources(KompasSession session, ModelInspectionService inspection)
    {
        _session = session;
        _inspection = inspection;
    }

    /// <summary>Габарит, масса и тела активной модели.</summary>
    /// <returns>Сводка модели: габарит, масса, тела; без подключения — <see cref="NotConnectedText"/>.</returns>
    [McpServerResource(UriTemplate = ActivePrefix + "summary", Name = "active-summary",
        Title = "Активная модель: сводка", MimeType = "text/plain")]
    [Description("Габарит, масса и тела активной модели КОМПАС (нужно подключение: kompas_connect).")]
    public async Task<string> Summary(CancellationToken ct)
    {
        // Without a connection the resource returns plain text instead of throwing, so a reading
        // client sees a hint rather than an error.
        if (!_session.IsConnected) return NotConnectedText;
        try
        {
            // The section mask is passed both to the query and to the renderer; keep the two
            // identical or the render will ask for sections that were never read.
            var view = await _inspection.DescribeModelAsync(
                ModelSections.Box | ModelSections.Mass | ModelSections.Bodies, ct: ct);
            return InspectionText.Render(view, ModelSections.Box | ModelSections.Mass | ModelSections.Bodies);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Non-cancellation failures are wrapped in McpException so the message reaches the
            // client; cancellation passes through untouched.
            throw new McpException("Не удалось прочитать модель: " + e.Message, e);
        }
    }
}
