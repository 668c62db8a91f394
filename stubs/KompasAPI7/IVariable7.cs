// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IVariable7
{
    string Name { get; }
    double Value { get; }
    string Expression { get; set; }
    string Note { get; set; }
    bool External { get; set; }
    bool Information { get; set; }
    string ParameterNote { get; }
    bool Delete();
}
