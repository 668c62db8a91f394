// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Объект двумерного содержимого.</summary>
public partial interface IDrawingObject
{
    DrawingObjectTypeEnum DrawingObjectType { get; }

    /// <summary>Габарит объекта; false — габарита нет.</summary>
    bool GetGabarit(out double x1, out double y1, out double x2, out double y2);

    void Delete();
}
