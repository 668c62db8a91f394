/*
 * Applies a cosmetic thread to a cylindrical face chosen either by list_faces index or by a point
 * on the face. The tool connects, checks the face selector, validates the thread parameters, takes
 * an auto-validation snapshot with a geometry-unchanged expectation, runs ThreadService, and
 * annotates the result against that snapshot.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Validation;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Условная резьба на цилиндрической грани.
/// </summary>
[McpServerToolType]
public sealed class ThreadTools
{
    private readonly KompasSession _session;
    private readonly ThreadService _threads;
    private readonly AutoValidation _autoValidation;

    public ThreadTools(KompasSession session, ThreadService threads, AutoValidation autoValidation)
    {
        _session = session;
        _threads = threads;
        _autoValidation = autoValidation;
    }

    [McpServerTool(Name = "thread", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Условная резьба на цилиндрической грани: вал — наружная, отверстие — внутренняя (решает КОМПАС по грани). " +
        "Геометрию не меняет; видна в дереве и на чертеже. Грань — faceIndex | x,y,z. " +
        "Номинал без diameter подбирается: у вала Ø грани, у отверстия Ø+1.08·шаг, к стандартному M — help(topic=\"threads\").")]
    public async Task<string> Thread(
        [Description("Индекс цилиндрической грани из list_faces")]
        int? faceIndex = null,
        [Description("X точки на грани, мм")] double? x = null,
        [Description("Y точки на грани, мм")] double? y = null,
        [Description("Z точки на грани, мм")] double? z = null,
        [Description("Номинальный диаметр, мм; пусто — подобрать по грани")]
        double? diameter = null,
        [Description("Шаг, мм; пусто — крупный шаг номинала (M10 → 1.5)")]
        double? pitch = null,
        [Description("Длина, мм; пусто — на всю грань. От какого торца, выбирает КОМПАС; ответ называет точки оси")]
        double? length = null,
        [Description("Левая резьба")] bool left = false,
        [Description("Имя операции в дереве")] string? name = null)
    {
        // Connects with no arguments, so the tool works even without an earlier kompas_connect
        // call.
        await _session.ConnectAsync();
        // Any single coordinate sets the point selector's flag, so a point missing some
        // coordinates counts as a selector here and is rejected just below.
        TargetSelection.RequireOne(
            (faceIndex.HasValue, "faceIndex (грань из list_faces)"),
            (x.HasValue || y.HasValue || z.HasValue, "x,y,z (точка на грани)"));
        Point3d? point = null;
        // The point is built only when no faceIndex is given; with faceIndex present, any
        // coordinates are ignored. For example, x=5 and y=0 with no z throws ArgumentException.
        if (faceIndex is null)
        {
            if (x is not { } px || y is not { } py || z is not { } pz)
                throw new ArgumentException("Точка на грани задана не полностью: нужны все три координаты x, y, z.");
            point = new Point3d(px, py, pz);
        }

        // The request is validated before the snapshot, so bad parameters fail before any model
        // state is read.
        var request = new ThreadRequest(diameter, pitch, length, left);
        request.Validate();
        var expectation = new GeometryUnchanged("резьба");
        // The state is captured before ThreadAsync so AnnotateAsync can compare it with the
        // result; the expectation says the body geometry should not change.
        var before = await _autoValidation.CaptureAsync(expectation);
        // Exactly one of faceIndex and point is non-null at this point.
        var result = await _threads.ThreadAsync(faceIndex, point, request, name);
        return await _autoValidation.AnnotateAsync(result.Describe(), expectation, before);
    }
}
