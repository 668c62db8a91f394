namespace Kompas.Mcp.Core.Modeling;

/// <summary>Объект задаётся ровно одним способом: ни ноль, ни два.</summary>
public static class TargetSelection
{
    public static void RequireOne(params ReadOnlySpan<(bool Given, string Name)> ways)
    {
        List<string> given = [], all = [];
        foreach ((bool chosen, string name) in ways)
        {
            all.Add(name);
            if (chosen) given.Add(name);
        }
        if (given.Count == 0)
            throw new ArgumentException($"Не задано, к чему применить: передайте одно из — {string.Join(" | ", all)}.");
        if (given.Count > 1)
            throw new ArgumentException($"Задано сразу несколько способов ({string.Join(" + ", given)}): оставьте один.");
    }
}
