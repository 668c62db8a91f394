namespace Kompas.Mcp.Core.Modeling;

/// <summary>Итог удаления узлов: сколько удалено, строка на адрес.</summary>
public sealed record BatchDeleteResult(int Deleted, IReadOnlyList<string> Lines);
