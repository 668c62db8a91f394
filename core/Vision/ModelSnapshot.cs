namespace Kompas.Mcp.Core.Vision;

/// <summary>Снимок модели: байты картинки, её тип, документ, ракурс, размер, куда сохранена копия.</summary>
public sealed record ModelSnapshot(
    byte[] Bytes,
    string MimeType,
    string DocumentRef,
    SnapshotView View,
    SnapshotUp? Up,
    int Width,
    int Height,
    string? SavedPath);
