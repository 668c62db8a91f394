// Stand-in КОМПАС (не КОМПАС): чтение DXF — отрезки, окружности, дуги, полилинии, точки и тексты раздела ENTITIES.
using System.Globalization;

namespace Kompas.StandIn;

public sealed partial class Document2D
{
    /// <summary>
    /// Only LINE, CIRCLE, ARC, POINT, TEXT and LWPOLYLINE entities are read in this stub. Other
    /// entities, such as SPLINE, ELLIPSE, MTEXT or block INSERTs, are silently skipped, unlike
    /// КОМПАС, which imports them. Layers and colours are also dropped.
    /// </summary>
    public bool LoadFromAdditionFormat(string fileName)
    {
        string[] lines = File.ReadAllLines(fileName);
        var canvas = ActiveContainer;
        (bool entities, string kind, int added) = (false, "", 0);
        List<(int Code, string Value)> v = [];
        double[] All(int c) => [.. v.Where(p => p.Code == c).Select(p => double.TryParse(p.Value, CultureInfo.InvariantCulture, out double d) ? d : 0)];
        double G(int c) => All(c).FirstOrDefault();
        for (int i = 0; i + 1 < lines.Length; i += 2)
        {
            if (!int.TryParse(lines[i], out int code)) return false;
            string value = lines[i + 1].Trim();
            if (code == 0)
            {
                // an entity ends where the next one starts
                if (entities && kind is "LINE" or "CIRCLE" or "ARC" or "POINT" or "TEXT")
                {
                    _ = kind switch
                    {
                        "LINE" => canvas.AddLineSegment(G(10), G(20), G(11), G(21), 1),
                        "ARC" => canvas.AddArc(G(10), G(20), G(40), G(50), G(51)),
                        "CIRCLE" => canvas.AddCircle(G(10), G(20), G(40)),
                        "POINT" => canvas.AddPoint(G(10), G(20)),
                        _ => (object)canvas.AddText(G(10), G(20), v.Find(p => p.Code == 1).Value ?? "", G(40), null, 1, false, false, G(50)),
                    };
                    added++;
                }
                // a polyline comes in as its segments; bit 1 of code 70 closes it
                else if (entities && kind == "LWPOLYLINE" && (All(10), All(20)) is var (x, y))
                    for (int k = 0, n = Math.Min(x.Length, y.Length); k < n - ((int)G(70) % 2 == 1 ? 0 : 1); k++, added++)
                        canvas.AddLineSegment(x[k], y[k], x[(k + 1) % n], y[(k + 1) % n], 1);
                (kind, v) = (value, []);
                entities &= value != "ENDSEC";
            }
            else if (code == 2 && kind == "SECTION") entities = value == "ENTITIES";
            else v.Add((code, value));
        }
        return added > 0;
    }
}
