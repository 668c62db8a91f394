// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IKompasDocument2D : IKompasDocument
{
    IDrawingContainer ActiveContainer { get; }
}
