/*
 * Checks the model_snapshot tool and the parsers and text formatter behind it. The server test
 * builds a block in a part, then asks for front and top images. It checks the reply text, the PNG
 * size read from the file header and the saved copy, and it checks that a bad combination of view
 * and up direction is refused. The direct tests feed words to SnapshotViews and SnapshotUps and
 * records to SnapshotText.Describe.
 */
using System.Buffers.Binary;
using Kompas.Mcp.Core.Vision;
using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Tests;

public class SnapshotTests
{
    [Fact]
    public async Task SnapshotIsPngSizedByResolution()
    {
        await using var server = await TestServer.StartAsync();
        await server.TextAsync("document_create", new() { ["type"] = "part" });
        await server.TextAsync("primitive", new() { ["kind"] = "block", ["length"] = 20, ["width"] = 10, ["height"] = 5 });
        // The path has no extension and its sub folder does not exist yet. The reply and the copy
        // are expected at path + ".png".
        var path = Path.Combine(Directory.CreateTempSubdirectory("kompas-snap-").FullName, "sub", "front");
        var result = await server.CallAsync("model_snapshot", new() { ["view"] = "front", ["resolution"] = 48, ["saveToFile"] = path });
        Assert.Equal($"Снимок «Деталь»: ракурс front, вверх Y, 400×300 пикс.\nКопия: {path}.png", ((TextContentBlock)result.Content[0]).Text);
        var png = ((ImageContentBlock)result.Content[1]).DecodedData.ToArray();
        // In a PNG the IHDR width and height are big-endian 32-bit values at byte offsets 16 and
        // 20.
        Assert.Equal((400, 300), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
        Assert.Equal(png, File.ReadAllBytes(path + ".png"));
        var top = await server.CallAsync("model_snapshot", new() { ["view"] = "top" });
        Assert.NotEqual(png, ((ImageContentBlock)top.Content[1]).DecodedData.ToArray());
        // With no view given the current view is used, and an up direction is refused for it.
        Assert.Contains("up не задаётся с view=current", await server.TextAsync("model_snapshot", new() { ["up"] = "Z" }));
        // Looking from the top, -Y is expected to lie along the line of sight, so it cannot serve
        // as the up direction.
        Assert.Contains("смотрит вдоль взгляда", await server.TextAsync("model_snapshot", new() { ["view"] = "top", ["up"] = "-Y" }));
    }

    [Fact]
    public void ViewAndUpWordsParse()
    {
        // Blank input means the current view, and parsing trims spaces and ignores case.
        Assert.Equal(SnapshotView.Current, SnapshotViews.Parse(" "));
        Assert.Equal(SnapshotView.Iso, SnapshotViews.Parse(" ISO "));
        Assert.Contains("front | rear", Assert.Throws<ArgumentException>(() => SnapshotViews.Parse("side")).Message);
        Assert.Null(SnapshotUps.Parse(null));
        Assert.Equal(SnapshotUp.MinusZ, SnapshotUps.Parse("-z"));
        Assert.Equal(SnapshotUp.X, SnapshotUps.Parse("+X"));
        Assert.Throws<ArgumentException>(() => SnapshotUps.Parse("W"));
    }

    [Fact]
    public void TextNamesViewUpSizeAndCopy()
    {
        // Describe leaves out the up part when it is null and adds a copy line only when a path is
        // given.
        Assert.Equal("Снимок «a.m3d»: ракурс iso, вверх -X, 10×20 пикс.",
            SnapshotText.Describe(new([], "image/png", "a.m3d", SnapshotView.Iso, SnapshotUp.MinusX, 10, 20, null)));
        Assert.Equal("Снимок «b»: ракурс current, 1×1 пикс.\nКопия: /t/b.png",
            SnapshotText.Describe(new([], "image/png", "b", SnapshotView.Current, null, 1, 1, "/t/b.png")));
    }
}
