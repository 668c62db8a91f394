namespace Kompas.Mcp.Core.Drawings;

/// <summary>Паспорт вида: место на листе, масштаб, локальная СК.</summary>
public sealed record DrawingViewInfo(int Number)
{
    public string Describe() => throw new NotImplementedException();
}
