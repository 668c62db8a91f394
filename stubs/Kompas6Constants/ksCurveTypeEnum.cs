// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Тип кривой ребра.</summary>
public enum ksCurveTypeEnum { ksLine, ksCircle, ksArc, ksEllipse, ksEllipseArc, ksNurbs }
