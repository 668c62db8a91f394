// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IFeature7
{
    string Name { get; set; }
    bool Excluded { get; set; }
    IVariable7[] Variables { get; }
}
