namespace Kompas.Mcp.Core.Drawings;

/// <summary>Поставленный размер, прочитанный обратно: вид, значение, привязка (адрес), что применилось из текста, допуск.</summary>
public sealed record DrawingDimensionResult(
    int ViewNumber, double Value, bool Associated, string BaseObjectAddress, string TextNote, string ToleranceReadBack);
