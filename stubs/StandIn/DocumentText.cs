// Stand-in КОМПАС: документ спецификации или текстовый в памяти, не сам КОМПАС.
namespace Kompas.StandIn;

/// <summary>Спецификация или текстовый документ.</summary>
public sealed partial class DocumentText : Document
{
}
