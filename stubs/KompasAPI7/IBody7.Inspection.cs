// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IBody7
{
    string Name { get; }
    IFace7[] Faces { get; }
    IEdge7[] Edges { get; }
    IVertex7[] Vertices { get; }
    IColorParam7 ColorParam { get; }
    ISectionParam7? Section(ksObj3dTypeEnum plane, double offset);
}

public partial interface IVertex7
{
    double[] Point { get; }
}

public partial interface IColorParam7
{
    int Color { get; }
    double Transparency { get; }
}

public partial interface ISectionParam7
{
    double Area { get; }
    double[] Centre { get; }
    double[] Gabarit { get; }
    double Ju { get; }
    double Jv { get; }
}
