using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Core.Query;

/// <summary>Машиночитаемая часть ответов осмотра: свойства записей в camelCase, числа округлены до 0.0001, пустое опущено.</summary>
public static class InspectionJson
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(), new Rounded(), new Xyz() },
    };

    /// <summary>Запрошенные разделы модели.</summary>
    public static JsonObject Model(ModelDescription description, ModelSections sections) => Node(description with
    {
        Components = sections.HasFlag(ModelSections.Components) ? description.Components : null,
        Mates = sections.HasFlag(ModelSections.Mates) ? description.Mates : null,
        Embodiments = sections.HasFlag(ModelSections.Embodiments) ? description.Embodiments : null,
    });

    /// <summary>Выделенное в окне.</summary>
    public static JsonNode Selection(SelectionSnapshot selection) => Node(selection);

    /// <summary>Измерение с названиями обоих объектов.</summary>
    public static JsonNode Measurement(MeasureResult result, string first, string second)
    {
        JsonObject node = Node(result);
        (node["first"], node["second"]) = (first, second);
        return node;
    }

    /// <summary>Сечение.</summary>
    public static JsonNode Section(SectionResult result) => Node(result);

    /// <summary>Одна грань подробно.</summary>
    public static JsonNode Face(FaceDetail face) => Node(face);

    /// <summary>Список граней; без подробностей — только индексы и типы.</summary>
    public static JsonNode Faces(IReadOnlyList<FaceInfo> faces, bool details, string? note = null) => List("faces", faces, details, note);

    /// <summary>Одно ребро подробно.</summary>
    public static JsonNode Edge(EdgeDetail edge) => Node(edge);

    /// <summary>Список рёбер; без подробностей — только индексы и типы.</summary>
    public static JsonNode Edges(IReadOnlyList<EdgeInfo> edges, bool details, string? note = null) => List("edges", edges, details, note);

    private static JsonObject Node<T>(T value) => (JsonObject)JsonSerializer.SerializeToNode(value, Options)!;

    private static JsonObject List<T>(string name, IReadOnlyList<T> items, bool details, string? note) where T : notnull
    {
        JsonArray list = (JsonArray)JsonSerializer.SerializeToNode(items, Options)!;
        if (!details)
        {
            foreach (JsonObject item in list.Cast<JsonObject>())
                foreach (string key in item.Select(p => p.Key).Where(k => k is not ("index" or "type")).ToList()) item.Remove(key);
        }
        return new JsonObject { ["count"] = items.Count, ["note"] = note, [name] = list };
    }

    private sealed class Rounded : JsonConverter<double>
    {
        public override double Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => reader.GetDouble();

        // + 0 turns −0 into 0
        public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options) =>
            writer.WriteNumberValue(Math.Round(value, 4) + 0);
    }

    private sealed class Xyz : JsonConverter<(double X, double Y, double Z)>
    {
        public override (double X, double Y, double Z) Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) =>
            throw new NotSupportedException();

        public override void Write(Utf8JsonWriter writer, (double X, double Y, double Z) value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, new { x = value.X, y = value.Y, z = value.Z }, options);
    }
}
