// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Обозначение на виде чертежа; номера продолжают DrawingObjectTypeEnum.</summary>
public enum ksSymbol2DTypeEnum
{
    ksLinearDimension = 8, ksAngularDimension, ksDiametralDimension, ksRadialDimension, ksRough, ksLeader, ksCentreMarker, ksCutLine, ksHatch,
}
