// Stand-in КОМПАС: документ в памяти и его файл в собственном простом формате (JSON), не сам КОМПАС.
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>
/// Документ. Файл — JSON публичных свойств с сеттером всего, что достижимо от документа (и в частичных классах);
/// общие ссылки остаются общими; [JsonIgnore] — не в файл.
/// </summary>
public abstract partial class Document : IKompasDocument
{
    private static readonly JsonSerializerOptions Format = new()
    {
        WriteIndented = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        IgnoreReadOnlyProperties = true,
        ReferenceHandler = ReferenceHandler.Preserve,
        AllowOutOfOrderMetadataProperties = true,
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
    public Documents? Owner { get; set; }

    public string Name => Path.GetFileName(PathName);

    /// <summary>Содержимое не то, что записано или прочитано последним.</summary>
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
        File.WriteAllText(path, json);
        (PathName, ReadOnly, _saved) = (Path.GetFullPath(path), false, json);
        return true;
    }

    /// <summary>Документ из файла; null — файл не этого формата.</summary>
    public static Document? Read(string path)
    {
        try
        {
            var doc = JsonSerializer.Deserialize<Document>(File.ReadAllText(path), Format)!;
            doc.Loaded();
            (doc.PathName, doc._saved) = (Path.GetFullPath(path), doc.Json());
            return doc;
        }
        catch (Exception e) when (e is JsonException or NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>После чтения файла: восстановить то, что в файл не шло.</summary>
    protected virtual void Loaded()
    {
    }

    private string Json() => JsonSerializer.Serialize(this, Format);

    // Наследник пишется с именем своего типа, чтобы файл читался обратно в те же классы.
    private static void Polymorphic(JsonTypeInfo info)
    {
        var type = info.Type;
        if (info.Kind != JsonTypeInfoKind.Object || type.IsSealed || type.Assembly != typeof(Document).Assembly)
            return;
        var kinds = type.Assembly.GetTypes().Where(t => t.IsSubclassOf(type) && !t.IsAbstract).ToList();
        if (kinds.Count == 0)
            return;
        info.PolymorphismOptions = new();
        kinds.ForEach(t => info.PolymorphismOptions.DerivedTypes.Add(new(t, t.Name)));
    }
}
