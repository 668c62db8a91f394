// Stand-in КОМПАС: место вставки фрагмента; зеркало — относительно его оси X.
namespace Kompas.StandIn;

public readonly record struct FragmentPlacement(double X, double Y, double Angle, double Scale, bool Mirror)
{
    public (double X, double Y) Map(double x, double y)
    {
        double a = Angle * Math.PI / 180, u = x * Scale, v = (Mirror ? -y : y) * Scale;
        return (X + u * Math.Cos(a) - v * Math.Sin(a), Y + u * Math.Sin(a) + v * Math.Cos(a));
    }
}
