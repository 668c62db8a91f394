// Stand-in КОМПАС (не КОМПАС): узел дерева с телами из файла другого формата.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Kompas.StandIn;

/// <summary>Импортированные тела: каждое построение кладёт в модель их копии (другие узлы меняют куски тел).</summary>
public sealed partial class ExchangeFeature : Feature
{
    [JsonIgnore]
    public List<Body> Bodies { get; set; } = [];

    /// <summary>Тела в файле документа — как их пишет обмен: куски-записи не читаются при ссылках формата документа.</summary>
    public string[] Stored
    {
        get => [.. Bodies.Select(b => JsonSerializer.Serialize(b, Document3D.BodyFormat))];
        set => Bodies = [.. value.Select(s => JsonSerializer.Deserialize<Body>(s, Document3D.BodyFormat)!)];
    }

    public override void Build(Model3D model) => model.Bodies.AddRange(Bodies.Select(b => Copy(b)));

    /// <summary>Копия тела; без colour — с цветом по умолчанию.</summary>
    public static Body Copy(Body b, bool colour = true) => new()
    {
        Name = b.Name, Pieces = [.. b.Pieces], Color = colour ? b.Color : 0xA8B4C0, Transparency = colour ? b.Transparency : 0,
    };
}
