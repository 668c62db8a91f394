namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Разбор вспомогательного объекта стороны сопряжения.</summary>
public static class MateDatums
{
    public static MateDatum Parse(string datum) => Words.Parse<MateDatum>(datum, "Неизвестный объект");
}
