// Stand-in КОМПАС: коллекция открытых документов в памяти, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Открытые документы: новый встаёт первым; активный — последний активированный.</summary>
public sealed partial class Documents : IDocuments
{
    private readonly List<Document> _list = [];

    public Document? Active { get; set; }

    public int Count => _list.Count;

    public IKompasDocument this[int index] => _list[index];

    public IKompasDocument Add(DocumentTypeEnum type, bool visible) => Put(type switch
    {
        DocumentTypeEnum.ksDocumentPart => new Document3D { DocumentType = type, TopPart = { Name = "Деталь" } },
        DocumentTypeEnum.ksDocumentAssembly => new Document3D { DocumentType = type, TopPart = { Name = "Сборка" } },
        DocumentTypeEnum.ksDocumentDrawing or DocumentTypeEnum.ksDocumentFragment => new Document2D { DocumentType = type },
        _ => new DocumentText { DocumentType = type },
    }, visible);

    public IKompasDocument? Open(string path, bool visible, bool readOnly)
    {
        var full = Path.GetFullPath(path);
        if (_list.FirstOrDefault(d => string.Equals(d.PathName, full, StringComparison.OrdinalIgnoreCase)) is { } open)
            return visible ? Active = open : open;
        if (!File.Exists(full) || Document.Read(full) is not { } doc)
            return null;
        doc.ReadOnly = readOnly;
        return Put(doc, visible);
    }

    /// <summary>Убрать закрытый документ; активным становится первый из оставшихся.</summary>
    public void Remove(Document doc)
    {
        _list.Remove(doc);
        if (Active == doc)
            Active = _list.FirstOrDefault();
    }

    private Document Put(Document doc, bool visible)
    {
        doc.Owner = this;
        _list.Insert(0, doc);
        if (visible)
            Active = doc;
        return doc;
    }
}
