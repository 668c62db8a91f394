/*
 * Thread order whose missing diameter, pitch or length are filled in from the threaded face.
 * Validate checks that given values are positive and that pitch is below diameter. Resolve picks
 * the nominal diameter and the coarse pitch from the Coarse table.
 */
using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Заказ резьбы: пустые размеры подбираются по грани.</summary>
public sealed record ThreadRequest(double? Diameter, double? Pitch, double? Length, bool Left)
{
    /// <summary>
    /// Metric coarse series: nominal diameter M and its coarse pitch, in mm.
    /// </summary>
    private static readonly (double M, double Pitch)[] Coarse =
    [
        (1, 0.25), (1.2, 0.25), (1.6, 0.35), (2, 0.4), (2.5, 0.45), (3, 0.5), (4, 0.7), (5, 0.8), (6, 1), (8, 1.25),
        (10, 1.5), (12, 1.75), (14, 2), (16, 2), (18, 2.5), (20, 2.5), (22, 2.5), (24, 3), (27, 3), (30, 3.5), (33, 3.5),
        (36, 4), (42, 4.5), (48, 5), (56, 5.5), (64, 6),
    ];

    public void Validate()
    {
        // Null values are skipped; !(v > 0) also rejects NaN.
        foreach ((double? value, string name) in new[] { (Diameter, "diameter"), (Pitch, "pitch"), (Length, "length") })
            if (value is { } v && !(v > 0))
                throw new ArgumentException($"{name} должен быть больше нуля, получено {v.ToString(CultureInfo.InvariantCulture)}.");
        // Only compares when both are given, since a lifted comparison with null is false.
        if (Pitch >= Diameter) throw new ArgumentException("Шаг резьбы pitch должен быть меньше номинального диаметра diameter.");
    }

    /// <summary>Номинал вала — Ø грани, отверстия — Ø + 1.08·шаг, до стандартного M; шаг — крупный.</summary>
    public (double Diameter, double Pitch) Resolve(double faceDiameter, bool outer)
    {
        // A shaft takes the M nearest the face diameter. A hole aims at face + 1.08·pitch, so face
        // 6.65 with pitch 1.25 gives M8. Ties go to the first table entry.
        double diameter = Diameter ?? Coarse.MinBy(c => Math.Abs(c.M - faceDiameter - (outer ? 0 : 1.08 * (Pitch ?? c.Pitch)))).M;
        return (diameter, Pitch ?? Coarse.MinBy(c => Math.Abs(c.M - diameter)).Pitch);
    }
}
