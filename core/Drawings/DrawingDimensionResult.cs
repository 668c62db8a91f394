namespace Kompas.Mcp.Core.Drawings;

/// <summary>Поставленный размер, прочитанный обратно: вид, значение, привязка, применённый текст и допуск.</summary>
/// <param name="BaseObjectAddress">Адрес объекта привязки (для ассоциативного размера).</param>
/// <param name="TextNote">Что из текста размера применилось; пусто — ничего.</param>
/// <param name="ToleranceReadBack">Допуск, прочитанный из размера; пусто — допуска нет.</param>
public sealed record DrawingDimensionResult(
    int ViewNumber, double Value, bool Associated, string BaseObjectAddress, string TextNote, string ToleranceReadBack);
