// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IDrawingObject
{
    DrawingObjectTypeEnum DrawingObjectType { get; }
    bool GetGabarit(out double x1, out double y1, out double x2, out double y2);
    void Delete();
}
