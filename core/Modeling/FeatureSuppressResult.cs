namespace Kompas.Mcp.Core.Modeling;

/// <summary>Итог исключения из расчёта: сколько узлов изменено и строка на каждый адрес.</summary>
public sealed record FeatureSuppressResult(int Changed, IReadOnlyList<string> Lines);
