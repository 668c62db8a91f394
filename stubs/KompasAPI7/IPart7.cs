// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IPart7
{
    string Name { get; set; }
    string Marking { get; set; }
    string Material { get; }
    double Density { get; }
    void SetMaterial(string material, double density);
    IVariable7[] Variables { get; }
    IVariable7 AddVariable(string name, double value, string note);
    IFeature7[] Features { get; }
    bool RebuildModel();
}
