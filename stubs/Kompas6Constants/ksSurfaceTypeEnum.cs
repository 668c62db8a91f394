// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum ksSurfaceTypeEnum { ksPlane, ksCylinder, ksCone, ksSphere, ksTorus, ksNurbs }
