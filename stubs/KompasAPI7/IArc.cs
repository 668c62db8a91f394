// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Дуга против часовой стрелки от Angle1 до Angle2, градусы.</summary>
public partial interface IArc : IDrawingObject
{
    double Xc { get; }
    double Yc { get; }
    double Radius { get; }
    double Angle1 { get; }
    double Angle2 { get; }
}
