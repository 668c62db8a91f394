namespace Kompas.Mcp.Core.Modeling;

/// <summary>Вид хендлов построения: «sk_…» у эскизов, «op_…» у операций.</summary>
public static class BuildHandles
{
    public static bool TryParse(string? text, out string handle) =>
        (handle = text?.Trim() ?? "").Length > 3 && (handle.StartsWith("sk_") || handle.StartsWith("op_"));
}
