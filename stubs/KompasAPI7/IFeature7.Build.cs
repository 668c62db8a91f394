// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IFeature7
{
    object[] BaseObjects { get; set; }
    ksDirectionTypeEnum Direction { get; set; }
    ksEndTypeEnum EndType { get; set; }
    ksBooleanTypeEnum BooleanType { get; set; }
    bool Closed { get; set; }
    bool Geometric { get; set; }
    bool Create();
    bool Delete();
    string Error { get; }
}
