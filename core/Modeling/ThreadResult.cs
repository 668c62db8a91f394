/*
 * Result of a built thread: handle, outer or inner, sizes and axis ends. Describe formats them in
 * invariant culture as M{diameter}×{pitch}, adding LH for a left-hand thread.
 */
using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Построенная резьба: хендл, вид, размеры, ось.</summary>
public sealed record ThreadResult(string Id, bool External, double Diameter, double Pitch, double Length, bool Left, Point3d Start, Point3d End)
{
    public string Describe() => string.Create(CultureInfo.InvariantCulture,
        $"{(External ? "Наружная" : "Внутренняя")} резьба M{Diameter}×{Pitch}{(Left ? " LH" : "")} длиной {Length} мм по оси от {Start} до {End}. Хендл операции: {Id}.");
}
