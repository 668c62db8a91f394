namespace Kompas.Mcp.Core.Modeling;

/// <summary>Вид хендлов построения: «sk_…» у эскизов, «op_…» у операций.</summary>
public static class BuildHandles
{
    /// <summary>Похож ли текст на хендл построения; <paramref name="handle"/> — он без пробелов по краям.</summary>
    public static bool TryParse(string? text, out string handle)
    {
        handle = text?.Trim() ?? "";
        return handle.Length > 3 && (handle.StartsWith("sk_", StringComparison.Ordinal) || handle.StartsWith("op_", StringComparison.Ordinal));
    }
}
