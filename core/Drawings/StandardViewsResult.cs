namespace Kompas.Mcp.Core.Drawings;

/// <summary>Набор созданных стандартных видов; Total — все виды чертежа.</summary>
public sealed record StandardViewsResult(
    IReadOnlyList<int> ViewNumbers, int Total, bool HiddenLinesRequested, bool HiddenLinesApplied)
{
    public int Created => ViewNumbers.Count;
}
