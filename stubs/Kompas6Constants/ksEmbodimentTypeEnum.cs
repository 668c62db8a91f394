// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

public enum ksEmbodimentTypeEnum { ksEmbodimentOrdinary, ksEmbodimentMirror, ksEmbodimentVariant }
