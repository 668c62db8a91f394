// Stand-in КОМПАС: геометрия — вид ребра.
namespace Kompas.StandIn;

public enum EdgeKind { Line, Circle, Arc }
