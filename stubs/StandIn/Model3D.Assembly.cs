// Stand-in КОМПАС (не КОМПАС): компоненты и сопряжения сборки.
using System.Text.Json.Serialization;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Model3D
{
    public double[] Placement { get; set; } = [0, 0, 0, 1, 0, 0, 0, 1, 0];
    public bool Fixed { get; set; }
    public List<Mate> Mates { get; set; } = [];

    /// <summary>Узел сборки, чья это копия; null — модель документа.</summary>
    [JsonIgnore]
    public Component? Owner { get; set; }

    IBody7[] IPart7.PlacedBodies => Owner is { } c ? [.. c.Placed.Where(b => b.Pieces.Any(p => !p.Cut))] : ((IPart7)this).ResultBodies;

    IPart7[] IPart7.Parts => [.. Features.OfType<Component>().Select(c => c.Part)];

    IMateConstraint3D[] IPart7.MateConstraints
    {
        get
        {
            Mates.ForEach(m => m.Model = this);
            return [.. Mates];
        }
    }

    public IPart7? AddFromFile(string fileName)
    {
        if (Document.Read(fileName) is not Document3D { TopPart: var part })
            return null;
        // KOMPAS inserts the base embodiment, not the one saved current
        part.SetCurrentEmbodiment(0);
        Add(new Component { Name = part.Name, FileName = fileName, Part = part });
        return part;
    }

    public bool Delete()
    {
        Owner?.Model?.Mates.RemoveAll(m => m.End1.Component == Owner || m.End2.Component == Owner);
        return Owner?.Delete() == true;
    }

    public IMateConstraint3D AddMateConstraint(ksMateConstraintTypeEnum type, IPart7? part1, object object1, IPart7? part2, object object2, double value, int direction)
    {
        Mates.Add(new() { ConstraintType = type, End1 = Mate.End.Of(part1, object1), End2 = Mate.End.Of(part2, object2), Value = value, Direction = direction, Model = this });
        return Mates[^1];
    }
}
