// Stand-in КОМПАС: виды, листы, технические требования и растр чертежа, не КОМПАС.
using System.Runtime.InteropServices;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Document2D
{
    public List<View> Views { get; set; } = [new()];
    public List<LayoutSheet> Sheets { get; set; } = [new()];
    public string TechnicalDemand { get; set; } = "";
    public DrawingMark SpecRough { get; set; } = new() { SymbolType = ksSymbol2DTypeEnum.ksRough };

    // the sheet's view holds what ActiveContainer puts on the drawing
    IView[] IKompasDocument2D.Views => [.. Views.Select(v => { (v.Doc, Views[0].Objects) = (this, Objects); return v; })];
    ILayoutSheet[] IKompasDocument2D.LayoutSheets => [.. Sheets.Select(s => { s.Doc = this; return s; })];
    ISymbol2D IKompasDocument2D.SpecRough => SpecRough;

    public ILayoutSheet AddLayoutSheet()
    {
        Sheets.Add(new() { Doc = this });
        return Sheets[^1];
    }

    public IView AddView(string fileName, double[] axes, double x, double y, double scale, bool hiddenLines)
    {
        var model = Read(fileName) as Document3D ?? throw new COMException($"«{fileName}» — не модель КОМПАС.");
        int n = Views.Max(v => v.Number) + 1;
        var view = new View
        {
            Number = n, Name = $"Вид {n}", X = x, Y = y, Scale = scale, HiddenLinesVisible = hiddenLines, SourceFileName = Path.GetFullPath(fileName),
            Axes = Frame.Of(default, new(axes[0], axes[1], axes[2]), new(axes[3], axes[4], axes[5])), Doc = this,
        };
        view.Project(model.TopPart);
        Views.Add(view);
        return view;
    }

    // sheet 1: frame, title block, the views' objects; hidden lines grey, symbols blue; resolution 0 is 96 dpi
    public bool SaveAsToRasterFormat(string path, int resolution, bool greyScale)
    {
        var (w, h) = (Sheets[0].Width, Sheets[0].Height);
        Views[0].Objects = Objects;
        double k = Math.Min((resolution > 0 ? resolution : 96) / 25.4, 6000 / Math.Max(w, h));
        var png = new PngCanvas((int)(w * k) + 1, (int)(h * k) + 1);
        void Poly(IEnumerable<(double X, double Y)> points, int color) => points.Zip(points.Skip(1))
            .ToList().ForEach(s => png.Line(s.First.X * k, (h - s.First.Y) * k, s.Second.X * k, (h - s.Second.Y) * k, color));
        // The title block is only its two border lines here, with no cells or text, unlike КОМПАС,
        // which renders the whole title block.
        Poly([(20, 5), (w - 5, 5), (w - 5, h - 5), (20, h - 5), (20, 5)], 0);
        Poly([(w - 190, 5), (w - 190, 60), (w - 5, 60)], 0);
        foreach (var v in Views)
            foreach (var o in v.Objects)
                Poly(o.Outline().Select(p => (v.X + p.X * v.Scale, v.Y + p.Y * v.Scale)), o switch { SketchLine { Style: 4 } => 0x909090, DrawingMark when !greyScale => 0x0000C0, _ => 0 });
        File.WriteAllBytes(path, png.Encode());
        return true;
    }
}
