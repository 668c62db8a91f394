// Stand-in КОМПАС (не КОМПАС): выделение документа для KompasAPI7.
using System.Text.Json.Serialization;
using KompasAPI7;

namespace Kompas.StandIn;

public abstract partial class Document
{
    [JsonIgnore]
    public SelectionManager Selection { get; } = new();

    ISelectionManager IKompasDocument.SelectionManager => Selection;
}
