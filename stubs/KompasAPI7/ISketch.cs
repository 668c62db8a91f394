// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface ISketch : IFeature7
{
    // Начало, орты X, Y и нормаль в мире — 12 чисел.
    double[] Placement { get; }
    bool IsEditing { get; }
    IDrawingContainer BeginEdit();
    void EndEdit();
}
