/*
 * Reads the active model's colour and transparency through the KOMPAS session and lists result
 * bodies whose colour or transparency differ from the model's own. TranslucentAsync reuses that
 * reading with the model itself placed first, and keeps the names whose transparency is above
 * zero.
 */
using Kompas.Mcp.Core.Documents;
using KompasAPI7;

namespace Kompas.Mcp.Core.Appearance;

/// <summary>Оформление активной модели.</summary>
public sealed class AppearanceService(KompasSession session)
{
    public Task<ModelAppearance> ReadAsync(CancellationToken ct = default) => session.RunAsync(app =>
    {
        IPart7 part = ActiveModel.Part(app);
        IColorParam7 own = part.ColorParam;
        // this API gives no textures or cut-outs
        return new ModelAppearance(Hex(own.Color), own.Transparency,
            [.. from b in part.ResultBodies let c = b.ColorParam where (c.Color, c.Transparency) != (own.Color, own.Transparency)
                select new ModelAppearance.ColoredObject(b.Name, Hex(c.Color), c.Transparency)], false, false);
    }, ct);

    public async Task<IReadOnlyList<string>> TranslucentAsync()
    {
        ModelAppearance a = await ReadAsync();
        return [.. a.Objects.Prepend(new("модель", a.Color, a.Transparency)).Where(o => o.Transparency > 0).Select(o => o.Name)];
    }

    /// <summary>
    /// Masks off the top byte and prints the low 24 bits as six hex digits, so 0x00FF8000 becomes
    /// #FF8000.
    /// </summary>
    private static string Hex(int color) => $"#{color & 0xFFFFFF:X6}";
}
