/*
 * Demands that exactly one of several alternative ways to address a target is given. With none it
 * throws an ArgumentException listing every option; with more than one it lists the ones given.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Объект задаётся ровно одним способом.</summary>
public static class TargetSelection
{
    public static void RequireOne(params (bool Given, string Name)[] ways)
    {
        var given = ways.Where(w => w.Given).Select(w => w.Name).ToList();
        if (given.Count != 1)
            throw new ArgumentException(given.Count == 0 ? $"Не задано, к чему применить: передайте одно из — {string.Join(" | ", ways.Select(w => w.Name))}."
                : $"Задано сразу несколько способов ({string.Join(" + ", given)}): оставьте один.");
    }
}
