// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Измерение двух объектов.</summary>
public partial interface IMeasureResult7
{
    /// <summary>Наименьшее расстояние, мм.</summary>
    double Distance { get; }

    /// <summary>Угол, градусы; NaN — не определён.</summary>
    double Angle { get; }

    /// <summary>Ближайшие точки {x, y, z} на первом и втором объектах.</summary>
    double[] Point1 { get; }

    double[] Point2 { get; }
}
