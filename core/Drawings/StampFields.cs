namespace Kompas.Mcp.Core.Drawings;

/// <summary>Отбор граф основной надписи к записи.</summary>
public static class StampFields
{
    /// <summary>Только переданные графы (значение не null), в порядке перечисления.</summary>
    public static IReadOnlyList<(StampField Field, string Value)> Collect(IEnumerable<(StampField Field, string? Value)> fields) =>
        fields.Where(f => f.Value is not null).Select(f => (f.Field, f.Value!)).ToList();
}
