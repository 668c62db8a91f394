namespace Kompas.Mcp.Core.Modeling;

/// <summary>Смещённая плоскость эскиза: нужна ли она и как её назвать в ответе.</summary>
public static class SketchOffsetPlane
{
    /// <summary>Выражение или ненулевое число — нужна; нулевое смещение — эскиз прямо на базовой плоскости.</summary>
    public static bool Required(ParameterInput offset) => offset.IsExpression || Math.Abs(offset.Value) > 1e-9;

    public static string Describe(string plane, ParameterInput offset) => $"плоскости, смещённой от {plane} на {offset} мм";
}
