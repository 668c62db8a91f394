// Stand-in КОМПАС: сдвиг объекта вида или фрагмента, не КОМПАС.
using System.Runtime.InteropServices;

namespace Kompas.StandIn;

public abstract partial class SketchObject
{
    // the moved copy's own properties are taken over, so the object keeps its place in the list and its links
    public void Move(double dx, double dy)
    {
        if (this is FragmentInsert f)
        {
            f.At = f.At with { X = f.At.X + dx, Y = f.At.Y + dy };
            return;
        }
        var moved = Moved(new(dx, dy, 0, 1, false)) ?? throw new COMException("Объект не сдвигается.");
        foreach (var p in GetType().GetProperties().Where(p => p.CanWrite && p.DeclaringType != typeof(SketchObject)))
            p.SetValue(this, p.GetValue(moved));
    }
}
