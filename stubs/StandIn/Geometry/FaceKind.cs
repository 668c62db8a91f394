// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — вид поверхности грани.
namespace Kompas.StandIn;

/// <summary>Вид поверхности грани.</summary>
public enum FaceKind { Plane, Cylinder, Cone, Sphere, Torus }
