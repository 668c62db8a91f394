// Stand-in КОМПАС: документы приложения, не сам КОМПАС.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Application
{
    /// <summary>Открытые документы stand-in.</summary>
    public Documents Docs { get; } = new();

    public IDocuments Documents => Alive(Docs);

    public IKompasDocument? ActiveDocument
    {
        get => Alive(Docs.Active);
        set => Docs.Active = Alive((Document?)value);
    }
}
