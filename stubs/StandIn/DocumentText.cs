// Stand-in КОМПАС: спецификация или текст.
namespace Kompas.StandIn;

public sealed class DocumentText : Document;
