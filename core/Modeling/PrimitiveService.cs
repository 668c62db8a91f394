/*
 * Builds a sketchless primitive body. It first checks that the sizes its kind needs are present,
 * then passes PartModeler.BuildAsync the feature type, a setup callback and the named parameters.
 */
using Kompas6Constants;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Элементарные тела без эскиза.</summary>
public sealed class PrimitiveService(PartModeler modeler)
{
    public Task<string> PrimitiveAsync(
        PrimitiveKind kind, ParameterInput x, ParameterInput y, ParameterInput z, ParameterInput? length,
        ParameterInput? width, ParameterInput? height, ParameterInput? diameter, PrimitiveResult result, bool forward,
        string? name, CoordinateAxis axis, FeatureLinkReport report)
    {
        (string Note, string Arg, ParameterInput? Input)[] sizes = kind switch
        {
            PrimitiveKind.Block => [("Длина", "length", length), ("Ширина", "width", width), ("Высота", "height", height)],
            PrimitiveKind.Sphere => [("Диаметр", "diameter", diameter)],
            _ => [("Диаметр", "diameter", diameter), ("Высота", "height", height)],
        };
        // Sizes given for another kind, such as length for a sphere, are ignored rather than
        // rejected.
        string[] missing = [.. sizes.Where(s => s.Input is null).Select(s => s.Arg)];
        if (missing.Length > 0)
            throw new ArgumentException($"kind={kind.ToString().ToLowerInvariant()} требует {string.Join(", ", missing)}.");
        // Feature type and base axis are found by adding the enum's ordinal to o3d_block and
        // o3d_axisOX. PrimitiveKind and CoordinateAxis must therefore keep the constants' order.
        // Input! holds after the missing check.
        return modeler.BuildAsync(ksObj3dTypeEnum.o3d_block + (int)kind, name, report, (part, f) =>
            (f.BaseObjects, f.Direction, f.BooleanType) = ([part.DefaultObject(ksObj3dTypeEnum.o3d_axisOX + (int)axis)],
                PartModeler.Way(forward), (ksBooleanTypeEnum)result),
            [("X", x), ("Y", y), ("Z", z), .. sizes.Select(s => (s.Note, s.Input!.Value))]);
    }
}
