namespace Kompas.Mcp.Core.Modeling;

/// <summary>Итог удаления нескольких узлов дерева: сколько удалено и строка на каждый адрес.</summary>
public sealed record BatchDeleteResult(int Deleted, IReadOnlyList<string> Lines);
