namespace Kompas.Mcp.Core.Modeling;

/// <summary>Смещённая плоскость эскиза: нужна ли и как назвать.</summary>
public static class SketchOffsetPlane
{
    public static bool Required(ParameterInput offset) => offset.IsExpression || Math.Abs(offset.Value) > 1e-9;

    public static string Describe(string plane, ParameterInput offset) => $"плоскости, смещённой от {plane} на {offset} мм";
}
