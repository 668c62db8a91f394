// Stand-in КОМПАС: чертёж или фрагмент.
namespace Kompas.StandIn;

public sealed partial class Document2D : Document;
