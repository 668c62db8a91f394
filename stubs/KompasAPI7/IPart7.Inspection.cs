// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IPart7
{
    IMassInertiaParam7 MassInertiaParam { get; }
    IColorParam7 ColorParam { get; }
    bool NeedRebuild { get; }
}

public partial interface IMassInertiaParam7
{
    double Volume { get; }
    double Mass { get; }
    double Area { get; }
    double Xc { get; }
    double Yc { get; }
    double Zc { get; }
}
