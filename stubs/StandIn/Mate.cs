// Stand-in КОМПАС (не КОМПАС): сопряжение компонентов — запись без решателя.
using System.Text.Json.Serialization;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Mate : IMateConstraint3D
{
    public ksMateConstraintTypeEnum ConstraintType { get; set; }
    public End End1 { get; set; } = new();
    public End End2 { get; set; } = new();
    public double Value { get; set; }
    public int Direction { get; set; }

    [JsonIgnore]
    public Model3D? Model { get; set; }

    public IPart7? Part1 => End1.Component?.Part;
    public IPart7? Part2 => End2.Component?.Part;
    public object BaseObject1 => End1.Object();
    public object BaseObject2 => End2.Object();
    public bool Valid => End1.Exists(Model!) && End2.Exists(Model!);

    public bool Delete() => Model!.Mates.Remove(this);

    /// <summary>Грань компонента (сквозной индекс) или базовый объект компонента либо сборки (null).</summary>
    public sealed class End
    {
        public Component? Component { get; set; }
        public int Face { get; set; } = -1;
        public ksObj3dTypeEnum Datum { get; set; }

        public object Object() => Face < 0 ? Datum : Faces(Component?.Part).ElementAtOrDefault(Face) ?? (object)Face;

        public bool Exists(Model3D assembly) => (Component is null || assembly.Features.Contains(Component)) && Face < Faces(Component?.Part).Length;

        public static End Of(IPart7? part, object o) => new()
        {
            Component = (part as Model3D)?.Owner,
            Face = o is IFace7 ? Array.IndexOf(Faces(part), o) : -1,
            Datum = o as ksObj3dTypeEnum? ?? default,
        };

        private static IFace7[] Faces(IPart7? part) => part is null ? [] : [.. part.ResultBodies.SelectMany(b => b.Faces)];
    }
}
