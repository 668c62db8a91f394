namespace Kompas.Mcp.Core.Drawings;

/// <summary>Объекты чертежа или фрагмента по типам и габарит геометрии.</summary>
public sealed record DrawingObjectsReport(string Text)
{
    public string Describe() => Text;
}
