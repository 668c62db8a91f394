// Stand-in КОМПАС (не КОМПАС): свойства сечения для KompasAPI7.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Сечение тела базовой плоскостью.</summary>
public sealed record SectionParam(double Area, double[] Centre, double[] Gabarit, double Ju, double Jv) : ISectionParam7;
