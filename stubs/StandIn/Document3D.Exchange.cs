// Stand-in КОМПАС (не КОМПАС): обмен моделями — STL из треугольников, STEP как простой файл кусков.
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Kompas6Constants;
using static Kompas6Constants.D3FormatConvType;
using static System.FormattableString;

namespace Kompas.StandIn;

public sealed partial class Document3D
{
    internal static readonly JsonSerializerOptions BodyFormat = new() { IgnoreReadOnlyProperties = true };

    public bool SaveAsToAdditionFormat(string fileName, D3FormatConvType format, bool binary)
    {
        Body[] bodies = [.. TopPart.Bodies.Where(b => b.Pieces.Any(p => !p.Cut))];
        // a facet: normal and three corners
        float[][] tris = [.. bodies.SelectMany(b => b.Triangles()).Select(t => new[] { t.Normal(), t.A, t.B, t.C }.SelectMany(p => new[] { (float)p.X, (float)p.Y, (float)p.Z }).ToArray())];
        // Only STL and STEP are written in this stub. Any other format, such as IGES or Parasolid,
        // gives false, unlike КОМПАС, which exports those too.
        if (format == format_STL && binary)
            File.WriteAllBytes(fileName, [.. new byte[80], .. BitConverter.GetBytes(tris.Length),
                .. tris.SelectMany(v => v.SelectMany(BitConverter.GetBytes).Concat(new byte[2]))]);
        else if (format == format_STL)
            File.WriteAllText(fileName, $"solid model\n{string.Concat(tris.Select(v => Invariant(
                $"facet normal {v[0]} {v[1]} {v[2]}\nouter loop\nvertex {v[3]} {v[4]} {v[5]}\nvertex {v[6]} {v[7]} {v[8]}\nvertex {v[9]} {v[10]} {v[11]}\nendloop\nendfacet\n")))}endsolid model\n");
        else if (format is >= format_STEP_AP203 and <= format_STEP_AP242)
        {
            bool colour = format != format_STEP_AP203;
            File.WriteAllText(fileName, $"ISO-10303-21;\nHEADER;\nFILE_SCHEMA(('{(colour ? "AUTOMOTIVE_DESIGN" : "CONFIG_CONTROL_DESIGN")}'));\nENDSEC;\nDATA;\n"
                + string.Concat(bodies.Select((b, i) => $"#{2 * i + 1}=STAND_IN_BODY('{JsonSerializer.Serialize(ExchangeFeature.Copy(b, colour), BodyFormat)}');\n"
                    + (colour ? $"#{2 * i + 2}=COLOUR_RGB('',{string.Join(",", new[] { 16, 8, 0 }.Select(k => Invariant($"{(b.Color >> k & 255) / 255.0:0.###}")))});\n" : "")))
                + "ENDSEC;\nEND-ISO-10303-21;\n");
        }
        else return false;
        return true;
    }

    public bool LoadFromAdditionFormat(string fileName, D3FormatConvType format, bool createComponentFiles)
    {
        List<Body> bodies;
        try
        {
            // STEP is read here only as this stub's own STAND_IN_BODY records. A STEP file from
            // another program therefore yields no bodies and false, unlike КОМПАС, which imports
            // standard STEP geometry.
            bodies = format switch
            {
                format_STEP => [.. Regex.Matches(File.ReadAllText(fileName), @"STAND_IN_BODY\('(.*)'\);").Select(m => JsonSerializer.Deserialize<Body>(m.Groups[1].Value, BodyFormat)!)],
                format_STL when ReadStl(File.ReadAllBytes(fileName)) is { Count: > 0 } t => [new Body { Name = Path.GetFileNameWithoutExtension(fileName), Pieces = [new Mesh(Frame.World, t)] }],
                _ => [],
            };
        }
        catch (Exception e) when (e is JsonException or FormatException)
        {
            return false;
        }
        if (bodies.Count == 0) return false;
        string name = "Импорт " + Path.GetFileName(fileName), stem = Path.ChangeExtension(Path.GetFullPath(fileName), null);
        if (!createComponentFiles || DocumentType != DocumentTypeEnum.ksDocumentAssembly)
        {
            TopPart.Add(new ExchangeFeature { Name = name, Bodies = bodies });
            return true;
        }
        // the converter writes each body as a part next to the source, inserts it as a component and saves the assembly beside them
        for (int i = 0; i < bodies.Count; i++)
        {
            var part = new Document3D { DocumentType = DocumentTypeEnum.ksDocumentPart, TopPart = { Name = bodies[i].Name } };
            part.TopPart.Add(new ExchangeFeature { Name = name, Bodies = [bodies[i]] });
            part.SaveAs($"{stem}_{i + 1}.m3d");
            TopPart.AddFromFile($"{stem}_{i + 1}.m3d");
        }
        return SaveAs(stem + ".a3d");
    }

    /// <summary>Треугольники STL: двоичного (84 + 50·n байт) или текстового (по вершинам).</summary>
    private static List<Triangle> ReadStl(byte[] data)
    {
        double F(int at) => BitConverter.ToSingle(data, at);
        List<Vec3> v = data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length
            ? [.. Enumerable.Range(0, (data.Length - 84) / 50 * 3).Select(k => 96 + k / 3 * 50 + k % 3 * 12).Select(a => new Vec3(F(a), F(a + 4), F(a + 8)))]
            : [.. Regex.Matches(Encoding.ASCII.GetString(data), @"vertex\s+(\S+)\s+(\S+)\s+(\S+)")
                .Select(m => new Vec3(Num(m.Groups[1].Value), Num(m.Groups[2].Value), Num(m.Groups[3].Value)))];
        return [.. v.Chunk(3).Where(c => c.Length == 3).Select(c => new Triangle(c[0], c[1], c[2]))];
    }

    private static double Num(string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
}
