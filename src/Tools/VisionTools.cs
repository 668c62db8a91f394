using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Appearance;
using Kompas.Mcp.Core.Vision;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Компактный снимок 3D-модели (PNG). Снимок — данные для обзора, текст в нём не читают:
/// детерминированный пересказ модели выдают <c>describe_model</c> и <c>drawing_export_image</c>.
/// </summary>
[McpServerToolType]
public sealed class VisionTools
{
    private readonly KompasSession _session;
    private readonly SnapshotService _snapshot;
    private readonly AppearanceService _appearance;

    // Зависимости — через экземпляр: их получает контейнер Host.
#pragma warning disable IDE0290
    public VisionTools(KompasSession session, SnapshotService snapshot, AppearanceService appearance)
    {
        _session = session;
        _snapshot = snapshot;
        _appearance = appearance;
    }
#pragma warning restore IDE0290

    /// <summary>Снимок активной модели с заданного ракурса и осью модели вверх кадра.</summary>
    [McpServerTool(Name = "model_snapshot", ReadOnly = true, OpenWorld = false)]
    [Description("PNG-снимок активной 3D-модели — только для пространственных вопросов; сначала " +
        "describe_model. Ракурс привязан к СК модели: эскиз на XOY плашмя виден во front, не в top; " +
        "«стол внизу» — view=iso, up=Z — help(topic=\"model-inspection\").")]
    public async Task<CallToolResult> Snapshot(
        [Description("DPI; 0 — экранное")] int resolution = 0,
        [Description("current (как повёрнуто окно) | front | rear | top | bottom | left | right | iso")]
        string view = "current",
        [Description("Ось модели вверх кадра: X | Y | Z | -X | -Y | -Z; пусто — Y. Не с current")]
        string? up = null,
        [Description("Сохранить копию .png (нужно, если клиент не показывает картинки)")]
        string? saveToFile = null,
        [Description("Скрыть плоскости, эскизы, оси на снимке")] bool hideAuxiliary = true)
    {
        // Connect before capturing: the snapshot and the translucency query both need a live
        // session, and connecting here lets the tool work without a prior kompas_connect call.
        await _session.ConnectAsync();

        // The false argument and the PNG format are fixed for this tool; resolution 0 means screen
        // DPI, and an empty up falls back to Y by the parameter's own rule.
        var snap = await _snapshot.CaptureActiveModelAsync(
            RasterImageFormat.Png, resolution, false, saveToFile,
            SnapshotViews.Parse(view), SnapshotUps.Parse(up), hideAuxiliary);

        // The text block comes first so a client that cannot show images still gets the
        // description and, when saveToFile is set, the path.
        var text = SnapshotText.Describe(snap);

        try
        {
            // The translucency note is optional: a null note leaves the text unchanged, so an
            // opaque model adds no extra line.
            var note = AppearanceText.TranslucentNote(await _appearance.TranslucentAsync(), snap.DocumentRef);
            if (note is not null) text += "\n" + note;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Прозрачность — дополнение к снимку: не вышло спросить — сообщаем, что проверить не удалось,
            // по снимку она всё равно не видна, и уверять в её отсутствии нельзя.
            text += "\nПрозрачность модели проверить не удалось: на снимке её всё равно не видно.";
        }

        // Text first, image second: the image bytes and MIME type come straight from the capture,
        // with no re-encoding here.
        return new CallToolResult
        {
            Content =
            [
                new TextContentBlock { Text = text },
                ImageContentBlock.FromBytes(snap.Bytes, snap.MimeType)
            ]
        };
    }
}
