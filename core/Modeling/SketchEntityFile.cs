/*
 * Reads sketch entity inputs from a JSON file holding either a bare array or an object with an
 * entities array. It uses the web serializer defaults: camelCase and case-insensitive property
 * names.
 */
using System.Text.Json;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Файл примитивов: [{type, …}] или {"entities": [...]}.</summary>
public static class SketchEntityFile
{
    public static IReadOnlyList<SketchEntityInput> Read(string path)
    {
        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            var root = doc.RootElement;
            // A JSON null array deserializes to null and becomes an empty list.
            return (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("entities", out var list) ? list : root)
                .Deserialize<SketchEntityInput[]>(JsonSerializerOptions.Web) ?? [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // Read and parse failures become an ArgumentException for entitiesFile, with the
            // original as inner exception. Other exception types pass through.
            throw new ArgumentException($"entitiesFile «{path}»: нужен читаемый JSON [{{type, …}}] или {{\"entities\": [...]}} — {ex.Message}", "entitiesFile", ex);
        }
    }
}
