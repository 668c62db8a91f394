// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum DocumentCloseOptions { kdDoNotSaveChanges, kdSaveChanges }
