// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

public enum ksMateConstraintTypeEnum { mc_Coincidence, mc_Distance, mc_Concentric, mc_Parallel, mc_Perpendicular, mc_Angle, mc_Tangency }
