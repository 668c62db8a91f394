// Stand-in КОМПАС (не КОМПАС): цвет объекта для KompasAPI7.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Цвет 0xRRGGBB и прозрачность 0…1.</summary>
public sealed record ColorParam(int Color, double Transparency) : IColorParam7;
