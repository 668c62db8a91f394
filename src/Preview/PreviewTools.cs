using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Conversion;
using Kompas.Mcp.Host.Tools;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Preview;

/// <summary>
/// Открывает окно с 3D-превью всех открытых в КОМПАС деталей и сборок (MCP Apps).
/// Клиенту без расширения (<c>McpApps.ClientSupportsUi</c>) инструмент только сообщает, что превью не будет.
/// Геометрия уезжает в <c>_meta</c> результата вызова, а не в <c>structuredContent</c>: модели
/// достаётся краткий ответ, сетки — странице.
/// </summary>
[McpServerToolType]
public sealed class PreviewTools(IServiceProvider services)
{
    /// <summary>Имя инструмента.</summary>
    public const string OpenName = "model_preview";

    /// <summary>Ключ <c>_meta</c> результата вызова, под которым уезжают сетки.</summary>
    public const string MeshesMetaKey = "kompas/meshes";

    /// <summary>Потолок суммы сырых позиций+нормалей+индексов по всем документам одного вызова.</summary>
    public const long MaxTotalBytes = 8L << 20;

    /// <summary>Открывает превью.</summary>
    /// <param name="server">Сервер; без расширения <c>ui</c> в объявлении клиента инструмент только сообщает об этом.</param>
    /// <param name="ct">Отмена.</param>
    /// <returns>Краткий ответ для модели; геометрия — в его _meta.</returns>
    [McpServerTool(Name = OpenName, ReadOnly = true, OpenWorld = false)]
    [Description("3D-превью для человека в окне клиента (MCP Apps): все открытые детали и сборки, крутить мышью, переключать вкладками. " +
                 "Снимок на момент вызова — зови после группы изменяющих операций. " +
                 "Клиент без MCP Apps превью не покажет; help(topic=\"live-preview\").")]
    public async Task<CallToolResult> Open(McpServer server, CancellationToken ct = default)
    {
        // Clients without the extension get shown=false and a pointer to model_snapshot; no meshes
        // are exported for them.
        if (!McpApps.ClientSupportsUi(server.ClientCapabilities))
        {
            const string message = "Клиент не объявил расширение MCP Apps (" + McpApps.ExtensionId + "), превью он не покажет. " +
                                   "Кадр по требованию — model_snapshot.";
            return ToolAnswer.Structured(message, new JsonObject { ["shown"] = false, ["message"] = message });
        }

        // Services are resolved per call instead of being injected into the constructor.
        var session = services.GetRequiredService<KompasSession>();
        if (!session.IsConnected)
        {
            // Not connected still reports shown=true with an empty documents array, because the
            // page can open and shows nothing.
            const string message = "КОМПАС не подключён — превью пустое. Сначала kompas_connect.";
            return ToolAnswer.Structured(message, new JsonObject
            {
                ["shown"] = true,
                ["documents"] = new JsonArray(),
                ["message"] = message
            });
        }

        var open = await services.GetRequiredService<ConversionService>().ExportOpenMeshesAsync(ct);

        // Активный документ — первый (UI берёт documents[0]): человек видит то, что агент собирает сейчас.
        var ordered = open.Documents.OrderByDescending(m => m.Active).ThenBy(m => m.Index);

        var documents = new JsonArray();
        var meshes = new JsonArray();
        long total = 0;

        // Documents are visited in the sorted order, so the byte budget goes to the active
        // document first.
        foreach (var doc in ordered)
        {
            string? failure = doc.Error;
            IReadOnlyList<MeshGroup>? groups = doc.Groups;
            // An error already reported by the export takes priority; zero triangles only turn
            // into a failure when there is no other error.
            if (failure is null && doc.Triangles == 0)
            {
                failure = "в документе ещё нет тел";
                groups = null;
            }

            long size = groups?.Sum(Size) ?? 0;
            // A document that would push the total past 8 MiB is dropped whole, and later smaller
            // ones may still fit; for example, 6 MiB followed by 3 MiB drops the second.
            if (groups is not null && total + size > MaxTotalBytes)
            {
                failure = $"сетка {size >> 10} КБ не влезла в ответ (потолок {MaxTotalBytes >> 20} МБ на все документы)";
                groups = null;
            }
            if (groups is not null) total += size;

            var entry = new JsonObject
            {
                ["index"] = doc.Index,
                ["name"] = doc.Name,
                ["type"] = doc.Type.ToString().ToLowerInvariant(),
                ["active"] = doc.Active
            };
            // Triangle and colour counts are written only when geometry is actually sent.
            if (groups is not null)
            {
                entry["triangles"] = doc.Triangles;
                entry["colors"] = groups.Count;
            }
            if (failure is not null) entry["error"] = failure;
            documents.Add(entry);

            // Each mesh entry is a clone of the document entry with groups added, so documents and
            // meshes stay aligned by position.
            var mesh = entry.DeepClone().AsObject();
            if (groups is not null) mesh["groups"] = new JsonArray([.. groups.Select(Encode)]);
            meshes.Add(mesh);
        }

        var text = documents.Count == 0
            ? "Открытых деталей и сборок нет — превью пустое."
            : $"Превью: {documents.Count} док., {total >> 10} КБ сеток. Это снимок — после следующих изменений зови снова.";
        if (open.Warning is not null) text += " ⚠ " + open.Warning;

        var structured = new JsonObject { ["shown"] = true, ["documents"] = documents, ["message"] = text };
        if (open.Warning is not null) structured["warning"] = open.Warning;

        var result = ToolAnswer.Structured(text, structured);
        // Meshes go in _meta rather than structuredContent, so the model only sees the short
        // documents list.
        result.Meta = new JsonObject { [MeshesMetaKey] = meshes };
        return result;
    }

    /// <summary>Группа сетки в JSON: цвет и непрозрачность числами, геометрия — массивами в base64.</summary>
    /// <param name="group">Группа сетки одного цвета.</param>
    /// <returns>Цвет, непрозрачность, позиции (float), нормали (по байту на компоненту, round(127×n)) и индексы (uint) в base64.</returns>
    private static JsonObject Encode(MeshGroup group)
    {
        // Each normal component is quantized to a signed byte: round(127×n) clamped to ±127, then
        // cast to byte in two's complement, e.g. -1.0 becomes 0x81.
        var normals = new byte[group.Normals.Length];
        for (var i = 0; i < normals.Length; i++)
            normals[i] = (byte)(int)Math.Clamp(MathF.Round(group.Normals[i] * 127f), -127f, 127f);

        return new JsonObject
        {
            ["color"] = new JsonArray(group.R, group.G, group.B),
            ["opacity"] = group.Opacity,
            ["positions"] = Convert.ToBase64String(MemoryMarshal.AsBytes(group.Positions.AsSpan())),
            ["normals"] = Convert.ToBase64String(normals),
            ["indices"] = Convert.ToBase64String(MemoryMarshal.AsBytes(group.Indices.AsSpan()))
        };
    }

    /// <summary>Размер группы сетки в байтах: позиции и индексы по 4 байта, нормали по одному.</summary>
    /// <param name="group">Группа сетки.</param>
    /// <returns>Число байт до кодирования в base64.</returns>
    private static long Size(MeshGroup group) => group.Positions.Length * 4L + group.Normals.Length + group.Indices.Length * 4L;
}
