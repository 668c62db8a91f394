// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum ksInsertFragmentModeEnum { ksFragmentReference, ksFragmentCopy, ksFragmentLocal, ksFragmentExplode }
