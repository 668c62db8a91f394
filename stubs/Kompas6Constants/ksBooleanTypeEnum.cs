// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum ksBooleanTypeEnum { bo_Union, bo_Subtraction, bo_Intersection, bo_NewBody }
