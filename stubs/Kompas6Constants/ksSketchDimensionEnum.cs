// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum ksSketchDimensionEnum { ksDimLength, ksDimHorizontal, ksDimVertical, ksDimDistance, ksDimRadius, ksDimDiameter, ksDimAngle }
