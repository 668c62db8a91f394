// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum ksDirectionTypeEnum { dtNormal, dtReverse, dtMiddlePlane = 3 }
