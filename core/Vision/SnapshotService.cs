/*
 * Renders the active 3D model to a raster file and returns it as a ModelSnapshot. Arguments are
 * checked and the orientation built before any KOMPAS call. The capture then runs on the session:
 * it sets the view and auxiliary geometry, writes the file, reads its bytes and restores the
 * document.
 */
using System.Buffers.Binary;
using Kompas.Mcp.Core.Documents;

namespace Kompas.Mcp.Core.Vision;

/// <summary>Снимок активной 3D-модели в растр.</summary>
public sealed class SnapshotService(KompasSession session)
{
    // from the model towards the viewer, in SnapshotView order after Current; front looks at XOY
    private static readonly double[][] Toward = [[0, 0, 1], [0, 0, -1], [0, 1, 0], [0, -1, 0], [-1, 0, 0], [1, 0, 0], [1, 1, 1]];

    /// <summary>Снимок с ракурса view осью up вверх кадра (up не с Current); resolution — DPI, 0 — экранное.</summary>
    public Task<ModelSnapshot> CaptureActiveModelAsync(
        RasterImageFormat format, int resolution, bool grayscale, string? saveToFile,
        SnapshotView view, SnapshotUp? up, bool hideAuxiliary)
    {
        // && binds tighter than ||, so this fails when up comes with Current or resolution is
        // outside 0…600; if both apply, the resolution message wins.
        if (view == SnapshotView.Current && up is not null || resolution is < 0 or > 600)
            throw new ArgumentException(resolution is < 0 or > 600 ? "resolution — DPI от 0 (экранное) до 600." : "up не задаётся с view=current: задайте view (front, top, iso…).");
        // Current drops up; an unset up defaults to −Z for Top, Z for Bottom and Y otherwise.
        up = view switch { SnapshotView.Current => null, SnapshotView.Top => up ?? SnapshotUp.MinusZ, SnapshotView.Bottom => up ?? SnapshotUp.Z, _ => up ?? SnapshotUp.Y };
        double[]? turn = null;
        if (up is { } u)
        {
            turn = [.. Toward[(int)view - 1], 0, 0, 0];
            // Six numbers: the direction toward the viewer, then the up axis. Front with default Y
            // gives [0,0,1,0,1,0]; −Z writes −1 at index 5.
            turn[3 + (int)u % 3] = u > SnapshotUp.Z ? -1 : 1;
            // An up axis along the viewing direction is rejected, e.g. Front with Z; Iso is
            // exempt.
            if (view != SnapshotView.Iso && turn[(int)u % 3] != 0)
                throw new ArgumentException($"Ось up={SnapshotUps.Word(u)} смотрит вдоль взгляда этого ракурса — выберите другую.");
        }
        var ext = "." + format.ToString().ToLowerInvariant();
        // the copy takes the image's extension whatever was given
        var saved = string.IsNullOrWhiteSpace(saveToFile) ? null : Path.ChangeExtension(Path.GetFullPath(saveToFile.Trim()), ext);
        if (saved is not null) Directory.CreateDirectory(Path.GetDirectoryName(saved)!);
        // Without a save path, the image goes to a uniquely named temp file that is deleted in
        // finally.
        var file = saved ?? Path.Combine(Path.GetTempPath(), $"kompas-snapshot-{Guid.NewGuid():N}{ext}");
        return session.RunAsync(app =>
        {
            var doc = ActiveModel.Document(app);
            var (hidden, was) = (doc.HideAllAuxiliaryGeom, doc.ViewOrientation);
            // The finally block restores both document settings even when the save throws.
            try
            {
                doc.HideAllAuxiliaryGeom = hideAuxiliary;
                // A null turn means Current, so the window's own orientation stays.
                doc.ViewOrientation = turn ?? was;
                if (!doc.SaveAsToRasterFormat(file, resolution, grayscale))
                    throw new InvalidOperationException($"КОМПАС не записал снимок в {file}.");
                var bytes = File.ReadAllBytes(file);
                // PNG keeps its size in IHDR: big-endian at bytes 16 and 20
                int Size(int at) => format == RasterImageFormat.Png ? BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(at)) : 0;
                // Width and height come only from PNG, so other formats report 0 × 0; jpg and tif
                // map to image/jpeg and image/tiff.
                return new ModelSnapshot(bytes, "image/" + ext[1..].Replace("jpg", "jpeg").Replace("tif", "tiff"),
                    doc.Name.Length > 0 ? doc.Name : doc.TopPart.Name, view, up, Size(16), Size(20), saved);
            }
            finally
            {
                (doc.HideAllAuxiliaryGeom, doc.ViewOrientation) = (hidden, was);
                if (saved is null) File.Delete(file);
            }
        });
    }
}
