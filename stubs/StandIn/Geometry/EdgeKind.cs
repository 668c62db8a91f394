// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — вид кривой ребра.
namespace Kompas.StandIn;

/// <summary>Вид кривой ребра.</summary>
public enum EdgeKind { Line, Circle, Arc }
