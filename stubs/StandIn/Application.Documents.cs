// Stand-in КОМПАС: открытые документы.
using Kompas6Constants;
using KompasAPI7;
using static Kompas6Constants.DocumentTypeEnum;

namespace Kompas.StandIn;

public sealed partial class Application : IDocuments
{
    private readonly List<Document> _docs = [];
    private Document? _active;

    public IDocuments Documents => Alive(this);

    public IKompasDocument? ActiveDocument
    {
        get => Alive(_active);
        set => _active = Alive((Document?)value);
    }

    public int Count => _docs.Count;

    public IKompasDocument this[int index] => _docs[index];

    public IKompasDocument Add(DocumentTypeEnum type, bool visible)
    {
        Document doc = type switch
        {
            ksDocumentPart or ksDocumentAssembly => new Document3D { TopPart = { Name = type == ksDocumentPart ? "Деталь" : "Сборка" } },
            ksDocumentDrawing or ksDocumentFragment => new Document2D(),
            _ => new DocumentText(),
        };
        doc.DocumentType = type;
        return Put(doc, visible);
    }

    public IKompasDocument? Open(string path, bool visible, bool readOnly)
    {
        var full = Path.GetFullPath(path);
        if (_docs.FirstOrDefault(d => string.Equals(d.PathName, full, StringComparison.OrdinalIgnoreCase)) is { } open)
            return visible ? _active = open : open;
        // Only JSON files written by this stub's SaveAs can be opened here, so native КОМПАС files
        // such as .m3d or .cdw give null, although КОМПАС itself opens them.
        if (!File.Exists(full) || Document.Read(full) is not { } doc)
            return null;
        doc.ReadOnly = readOnly;
        return Put(doc, visible);
    }

    public void Remove(Document doc)
    {
        _docs.Remove(doc);
        if (_active == doc)
            _active = _docs.FirstOrDefault();
    }

    private Document Put(Document doc, bool visible)
    {
        doc.Owner = this;
        _docs.Insert(0, doc);
        if (visible)
            _active = doc;
        return doc;
    }
}
