// Stand-in КОМПАС (не КОМПАС): массо-центровочные характеристики для KompasAPI7.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Объём, мм³, масса, г, площадь, мм², центр масс, мм.</summary>
public sealed record MassProperties(double Volume, double Mass, double Area, double Xc, double Yc, double Zc) : IMassInertiaParam7;
