/*
 * Fetches the active 3D document or its top part, failing with a hint about the tool to use.
 */
using KompasAPI7;

namespace Kompas.Mcp.Core.Documents;

/// <summary>Активная деталь или сборка; на потоке КОМПАС.</summary>
internal static class ActiveModel
{
    /// <summary>
    /// The as-cast gives null for 2D documents too, so the message tells no document apart from a
    /// wrong type.
    /// </summary>
    public static IKompasDocument3D Document(IApplication app) => app.ActiveDocument as IKompasDocument3D
        ?? throw new InvalidOperationException(app.ActiveDocument is null
            ? "Нет активного документа: создайте деталь (document_create) или откройте файл (document_open)."
            : "Активный документ — не деталь и не сборка: создайте или активируйте модель (document_create, document_open).");

    public static IPart7 Part(IApplication app) => Document(app).TopPart;
}
