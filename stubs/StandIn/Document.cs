// Stand-in КОМПАС: документ и его файл (JSON).
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public abstract partial class Document : IKompasDocument
{
    private static readonly JsonSerializerOptions Format = new()
    {
        IgnoreReadOnlyProperties = true,
        ReferenceHandler = ReferenceHandler.Preserve,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { Polymorphic } },
    };

    private string? _saved;

    public DocumentTypeEnum DocumentType { get; set; }

    [JsonIgnore]
    public string PathName { get; set; } = "";

    [JsonIgnore]
    public bool ReadOnly { get; set; }

    [JsonIgnore]
    public Application? Owner { get; set; }

    public string Name => Path.GetFileName(PathName);

    public bool Changed => _saved != Json();

    public bool Close(DocumentCloseOptions options)
    {
        if (options == DocumentCloseOptions.kdSaveChanges && !Save())
            return false;
        Owner?.Remove(this);
        return true;
    }

    public bool Save() => !ReadOnly && PathName.Length > 0 && SaveAs(PathName);

    public bool SaveAs(string path)
    {
        var json = Json();
        // The document is written as JSON text whatever the extension, whereas КОМПАС writes its
        // own binary format, so КОМПАС cannot read files saved here.
        File.WriteAllText(path, json);
        (PathName, ReadOnly, _saved) = (Path.GetFullPath(path), false, json);
        return true;
    }

    public static Document? Read(string path)
    {
        try
        {
            var doc = JsonSerializer.Deserialize<Document>(File.ReadAllText(path), Format)!;
            (doc as Document3D)?.TopPart.Rebuild();
            (doc.PathName, doc._saved) = (Path.GetFullPath(path), doc.Json());
            return doc;
        }
        catch (Exception e) when (e is JsonException or NotSupportedException)
        {
            return null;
        }
    }

    private string Json() => JsonSerializer.Serialize(this, Format);

    // Наследник пишется с именем типа, чтобы читался в тот же класс.
    private static void Polymorphic(JsonTypeInfo info)
    {
        var type = info.Type;
        if (info.Kind == JsonTypeInfoKind.Object && !type.IsSealed && type.Assembly == typeof(Document).Assembly
            && type.Assembly.GetTypes().Where(t => t.IsSubclassOf(type) && !t.IsAbstract).ToList() is [_, ..] kinds)
        {
            info.PolymorphismOptions = new();
            kinds.ForEach(t => info.PolymorphismOptions.DerivedTypes.Add(new(t, t.Name)));
        }
    }
}
