// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — грань тела.
namespace Kompas.StandIn;

/// <summary>
/// Грань в мировых координатах: площадь, центр тяжести поверхности, точка на самой грани; у плоской Direction —
/// внешняя нормаль, у прочих — направление оси, Origin — точка оси (у сферы — центр), Radius — радиус (у тора — малый).
/// </summary>
public sealed record Face(FaceKind Kind, double Area, Vec3 Centre, Vec3 Point, Vec3 Direction, Vec3 Origin = default, double Radius = 0)
{
    /// <summary>Индекс куска в теле.</summary>
    public int Piece { get; init; }

    /// <summary>Индексы рёбер грани в теле.</summary>
    public IReadOnlyList<int> Edges { get; init; } = [];
}
