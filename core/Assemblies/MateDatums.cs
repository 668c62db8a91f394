namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Разбор вспомогательного объекта стороны сопряжения.</summary>
public static class MateDatums
{
    /// <summary>plane_xy | plane_xz | plane_yz | axis_x | axis_y | axis_z | origin.</summary>
    public static MateDatum Parse(string datum) => datum?.Trim().ToLowerInvariant() switch
    {
        "plane_xy" => MateDatum.PlaneXy,
        "plane_xz" => MateDatum.PlaneXz,
        "plane_yz" => MateDatum.PlaneYz,
        "axis_x" => MateDatum.AxisX,
        "axis_y" => MateDatum.AxisY,
        "axis_z" => MateDatum.AxisZ,
        "origin" => MateDatum.Origin,
        _ => throw new ArgumentException(
            $"Неизвестный объект '{datum}'. Допустимо: plane_xy | plane_xz | plane_yz | axis_x | axis_y | axis_z | origin."),
    };
}
