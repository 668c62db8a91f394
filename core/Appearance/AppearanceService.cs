using Kompas.Mcp.Core.Documents;
using KompasAPI7;

namespace Kompas.Mcp.Core.Appearance;

/// <summary>Чтение оформления активной модели.</summary>
public sealed class AppearanceService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Цвета и прочее оформление активной модели; в объектах — тела, чей цвет не как у модели.</summary>
    public Task<ModelAppearance> ReadAsync(CancellationToken ct = default) => _session.RunAsync(app =>
    {
        IPart7 part = ActiveModel.Part(app);
        IColorParam7 own = part.ColorParam;
        // the stand-in and this API carry no textures or cut-outs: nothing sets them
        return new ModelAppearance(Hex(own.Color), own.Transparency,
            [.. part.ResultBodies.Where(b => b.ColorParam.Color != own.Color || b.ColorParam.Transparency != own.Transparency)
                .Select(b => new ColoredObject(b.Name, Hex(b.ColorParam.Color), b.ColorParam.Transparency))],
            false, false);
    }, ct);

    /// <summary>Названия полупрозрачных объектов активной модели; пусто — всё непрозрачно.</summary>
    public async Task<IReadOnlyList<string>> TranslucentAsync()
    {
        ModelAppearance a = await ReadAsync();
        return [.. (a.Transparency > 0 ? ["модель"] : Array.Empty<string>()).Concat(a.Objects.Where(o => o.Transparency > 0).Select(o => o.Name))];
    }

    private static string Hex(int color) => $"#{color & 0xFFFFFF:X6}";
}
