// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum DrawingObjectTypeEnum { ksDrLineSeg = 1, ksDrCircle, ksDrArc, ksDrPoint, ksDrText, ksDrDimension, ksDrInsertFragment }
