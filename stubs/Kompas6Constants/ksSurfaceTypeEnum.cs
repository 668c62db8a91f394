// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Тип поверхности грани.</summary>
public enum ksSurfaceTypeEnum { ksPlane, ksCylinder, ksCone, ksSphere, ksTorus, ksNurbs }
