// Stand-in КОМПАС (не КОМПАС): чтение DXF — отрезки, окружности и дуги раздела ENTITIES.
using System.Globalization;

namespace Kompas.StandIn;

public sealed partial class Document2D
{
    public bool LoadFromAdditionFormat(string fileName)
    {
        string[] lines = File.ReadAllLines(fileName);
        var canvas = ActiveContainer;
        (bool entities, string kind, int added) = (false, "", 0);
        Dictionary<int, double> v = [];
        double G(int c) => v.GetValueOrDefault(c);
        for (int i = 0; i + 1 < lines.Length; i += 2)
        {
            if (!int.TryParse(lines[i], out int code)) return false;
            string value = lines[i + 1].Trim();
            if (code == 0)
            {
                // an entity ends where the next one starts
                if (entities && kind is "LINE" or "CIRCLE" or "ARC")
                {
                    _ = kind == "LINE" ? canvas.AddLineSegment(G(10), G(20), G(11), G(21), 1)
                        : kind == "ARC" ? canvas.AddArc(G(10), G(20), G(40), G(50), G(51)) : (object)canvas.AddCircle(G(10), G(20), G(40));
                    added++;
                }
                (kind, v) = (value, []);
                entities &= value != "ENDSEC";
            }
            else if (code == 2 && kind == "SECTION") entities = value == "ENTITIES";
            else if (double.TryParse(value, CultureInfo.InvariantCulture, out double d)) v[code] = d;
        }
        return added > 0;
    }
}
