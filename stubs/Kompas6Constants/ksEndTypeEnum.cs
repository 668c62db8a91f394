// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum ksEndTypeEnum { etBlind, etThroughAll, etUpToSurfaceTo = 4 }
