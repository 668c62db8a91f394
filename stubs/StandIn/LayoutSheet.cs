// Stand-in КОМПАС: лист чертежа и его основная надпись, не КОМПАС.
using System.Globalization;
using System.Text.Json.Serialization;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Лист; графы 1, 3, 5, 6 при ассоциативном виде ведёт модель, графа 2 на втором и далее листах не пишется.</summary>
public sealed partial class LayoutSheet : ILayoutSheet
{
    private static readonly double[] Sides = [1189, 841, 594, 420, 297, 210, 148];
    private double _w, _h;

    public int Format { get; set; } = 4;
    public bool Landscape { get => Format == 6 ? _w > _h : field; set; }
    public double Width { get => Format == 6 ? _w : Sides[Landscape ? Format : Format + 1]; set => _w = value; }
    public double Height { get => Format == 6 ? _h : Sides[Landscape ? Format + 1 : Format]; set => _h = value; }
    public Dictionary<int, string> Stamp { get; set; } = [];

    [JsonIgnore]
    internal Document2D? Doc { get; set; }

    public string this[int column]
    {
        get => Derived(column) ?? Stamp.GetValueOrDefault(column, "");
        set
        {
            if (Derived(column) is null && !(column == 2 && Doc?.Sheets.IndexOf(this) > 0)) Stamp[column] = value;
        }
    }

    private string? Derived(int column) => column is 1 or 3 or 5 or 6 && Doc?.Views.FirstOrDefault(v => v.SourceFileName != "") is { } v
        && Document.Read(v.SourceFileName) is Document3D { TopPart: var m } ? column switch
        {
            1 => m.Name,
            3 => m.Material,
            5 => (m.Bodies.Sum(b => b.Volume()) * m.Density / 1e6).ToString("0.###", CultureInfo.InvariantCulture),
            _ => string.Format(CultureInfo.InvariantCulture, v.Scale >= 1 ? "{0:0.##}:1" : "1:{1:0.##}", v.Scale, 1 / v.Scale),
        } : null;
}
