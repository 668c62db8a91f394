namespace Kompas.Mcp.Core.Drawings;

/// <summary>Адрес окружности или дуги вида для размера Ø/R.</summary>
public static class CircularObjectMatch
{
    /// <summary>Адрес objectKind (circle | arc) + objectIndex; оба не заданы — null, задан один из двух — ошибка.</summary>
    public static (bool IsArc, int Index)? ParseAddressInput(string? objectKind, int objectIndex)
    {
        var kind = (objectKind ?? "").Trim().ToLowerInvariant();
        if (kind.Length == 0 && objectIndex == -1)
            return null;
        if (kind is not ("circle" or "arc"))
            throw new ArgumentException(kind.Length == 0
                ? $"objectIndex={objectIndex} задан без objectKind: укажите circle | arc."
                : $"Неизвестный objectKind '{objectKind}'. Допустимо: circle | arc.");
        if (objectIndex < 0)
            throw new ArgumentException($"objectKind={kind}: укажите objectIndex ≥ 0 (индекс из describe_drawing).");
        return (kind == "arc", objectIndex);
    }
}
