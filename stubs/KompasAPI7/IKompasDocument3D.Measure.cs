// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IKompasDocument3D
{
    IMeasureResult7 Measure(object first, object second);
}

public partial interface IMeasureResult7
{
    double Distance { get; }
    double Angle { get; }
    double[] Point1 { get; }
    double[] Point2 { get; }
}
