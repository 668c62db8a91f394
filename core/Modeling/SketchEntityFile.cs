using System.Text.Json;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Файл примитивов: JSON-массив [{type, …}] или {"entities": [...]}.</summary>
public static class SketchEntityFile
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static IReadOnlyList<SketchEntityInput> Read(string path)
    {
        string text;
        try
        {
            text = File.ReadAllText(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new ArgumentException($"entitiesFile: не удалось прочитать «{path}»: {ex.Message}", "entitiesFile", ex);
        }
        try
        {
            using JsonDocument doc = JsonDocument.Parse(text);
            JsonElement list = doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty("entities", out JsonElement inner) ? inner : doc.RootElement;
            return list.Deserialize<SketchEntityInput[]>(Json) ?? [];
        }
        catch (JsonException ex)
        {
            throw new ArgumentException(
                $"entitiesFile: «{path}» — не JSON вида [{{type, …}}] или {{\"entities\": [...]}}: {ex.Message}", "entitiesFile", ex);
        }
    }
}
