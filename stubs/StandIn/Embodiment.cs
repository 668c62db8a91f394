// Stand-in КОМПАС (не КОМПАС): исполнение детали.
using System.Text.Json.Serialization;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Исполнение: номер, вид, родитель, свои выражения переменных и параметров (имя → выражение).</summary>
public sealed class Embodiment : IEmbodiment
{
    public string Number { get; set; } = "";
    public string AdditionalNumber { get; set; } = "";
    public ksEmbodimentTypeEnum Kind { get; set; }
    public int Parent { get; set; }
    public bool Depended { get; set; }
    public Dictionary<string, string> Values { get; set; } = [];

    [JsonIgnore]
    public Model3D? Model { get; set; }

    public string FullMarking => Kind == ksEmbodimentTypeEnum.ksEmbodimentVariant ? Number
        : (Model?.Marking ?? "") + (Model?.Marking.Length > 0 && Number.Length > 0 ? "-" : "") + Number + (AdditionalNumber.Length > 0 ? "." + AdditionalNumber : "");
}
