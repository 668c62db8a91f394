// Stand-in КОМПАС: место вставки фрагмента, не сам КОМПАС.
namespace Kompas.StandIn;

/// <summary>Место вставки: точка, поворот (градусы), масштаб, зеркало относительно оси X фрагмента.</summary>
public readonly record struct FragmentPlacement(double X, double Y, double Angle, double Scale, bool Mirror)
{
    public (double X, double Y) Map(double x, double y)
    {
        (x, y) = (x * Scale, (Mirror ? -y : y) * Scale);
        double cos = Math.Cos(Angle * Math.PI / 180), sin = Math.Sin(Angle * Math.PI / 180);
        return (X + x * cos - y * sin, Y + x * sin + y * cos);
    }
}
