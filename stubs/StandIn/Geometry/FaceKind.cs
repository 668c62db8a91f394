// Stand-in КОМПАС: геометрия — вид грани.
namespace Kompas.StandIn;

public enum FaceKind { Plane, Cylinder, Cone, Sphere, Torus }
