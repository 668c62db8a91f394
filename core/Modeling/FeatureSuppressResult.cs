namespace Kompas.Mcp.Core.Modeling;

/// <summary>Итог исключения: сколько изменено, строка на адрес.</summary>
public sealed record FeatureSuppressResult(int Changed, IReadOnlyList<string> Lines);
