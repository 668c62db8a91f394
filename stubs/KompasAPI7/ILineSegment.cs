// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Отрезок.</summary>
public partial interface ILineSegment : IDrawingObject
{
    double X1 { get; }
    double Y1 { get; }
    double X2 { get; }
    double Y2 { get; }

    /// <summary>1 — основная, 3 — осевая.</summary>
    int Style { get; }
}
