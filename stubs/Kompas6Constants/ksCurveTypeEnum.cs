// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum ksCurveTypeEnum { ksLine, ksCircle, ksArc, ksEllipse, ksEllipseArc, ksNurbs }
