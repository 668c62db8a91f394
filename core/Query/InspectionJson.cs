/*
 * Serialises inspection results to JSON nodes with web defaults (camelCase names) and leaves out
 * null properties. Every double is rounded to four decimals, and coordinate triples are written as
 * {x, y, z} objects. Single results become one object. Lists of faces or edges are wrapped with a
 * count and an optional note, and can be cut down to index and type.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Core.Query;

/// <summary>JSON ответов осмотра: числа до 0.0001, null опущены.</summary>
public static class InspectionJson
{
    /// <summary>
    /// JsonStringEnumConverter writes enums by name rather than number.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(), new Rounded(), new Xyz() },
    };

    public static JsonObject Model(ModelDescription description, ModelSections sections) => Node(description);
    public static JsonNode Selection(SelectionSnapshot selection) => Node(selection);
    public static JsonNode Section(SectionResult result) => Node(result);
    public static JsonNode Face(FaceDetail face) => Node(face);
    public static JsonNode Edge(EdgeDetail edge) => Node(edge);

    public static JsonNode Measurement(MeasureResult result, string first, string second)
    {
        // Node casts to JsonObject, so the result must serialise to an object. The two operand
        // labels are then added as first and second.
        JsonObject node = Node(result);
        (node["first"], node["second"]) = (first, second);
        return node;
    }

    public static JsonNode Faces(IReadOnlyList<FaceInfo> faces, bool details, string? note = null) => List("faces", faces, details, note);

    public static JsonNode Edges(IReadOnlyList<EdgeInfo> edges, bool details, string? note = null) => List("edges", edges, details, note);

    internal static JsonObject Node<T>(T value) => (JsonObject)JsonSerializer.SerializeToNode(value, Options)!;

    private static JsonObject List<T>(string name, IReadOnlyList<T> items, bool details, string? note)
    {
        JsonArray list = (JsonArray)JsonSerializer.SerializeToNode(items, Options)!;
        // Without details each item keeps only index and type. Keys are copied to a list first
        // because a JsonObject can't be changed while it is being enumerated.
        if (!details)
            foreach (JsonObject item in list.Cast<JsonObject>())
                foreach (string key in item.Select(p => p.Key).Where(k => k is not ("index" or "type")).ToList()) item.Remove(key);
        return new() { ["count"] = items.Count, ["note"] = note, [name] = list };
    }

    /// <summary>
    /// Rounding happens only on write. For example, 12.345678 is written as 12.3457, while reading
    /// returns the number unchanged.
    /// </summary>
    private sealed class Rounded : JsonConverter<double>
    {
        public override double Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => reader.GetDouble();

        // + 0 turns −0 into 0
        public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options) => writer.WriteNumberValue(Math.Round(value, 4) + 0);
    }

    private sealed class Xyz : JsonConverter<(double X, double Y, double Z)>
    {
        public override (double X, double Y, double Z) Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => throw new NotSupportedException();

        /// <summary>
        /// The anonymous object goes back through the same options, so its coordinates are rounded
        /// too. Reading a triple throws NotSupportedException.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, (double X, double Y, double Z) v, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, new { x = v.X, y = v.Y, z = v.Z }, options);
    }
}
