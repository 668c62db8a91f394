// Stand-in КОМПАС: документ чертежа или фрагмента в памяти, не сам КОМПАС.
namespace Kompas.StandIn;

/// <summary>Чертёж или фрагмент; содержимое добавляют частичные классы помощников.</summary>
public sealed partial class Document2D : Document
{
}
