namespace Kompas.Mcp.Core.Conversion;

/// <summary>Разбор и названия форматов импорта 3D-моделей.</summary>
public static class ModelImportFormats
{
    // .prt/.asm are absent on purpose: NX, Creo and Solid Edge share them, so the format must be named.
    private static readonly (string Word, ModelImportFormat Format, string Name, string[] Extensions)[] Table =
    [
        ("step", ModelImportFormat.Step, "STEP", [".step", ".stp"]),
        ("iges", ModelImportFormat.Iges, "IGES", [".iges", ".igs"]),
        ("sat", ModelImportFormat.Sat, "ACIS (SAT)", [".sat", ".sab"]),
        ("xt", ModelImportFormat.Xt, "Parasolid (X_T)", [".x_t", ".x_b"]),
        ("stl", ModelImportFormat.Stl, "STL", [".stl"]),
        ("c3d", ModelImportFormat.C3d, "C3D", [".c3d"]),
        ("jt", ModelImportFormat.Jt, "JT", [".jt"]),
        ("obj", ModelImportFormat.Obj, "OBJ", [".obj"]),
        ("nx", ModelImportFormat.Nx, "NX", []),
        ("creo", ModelImportFormat.Creo, "Creo", []),
        ("sw", ModelImportFormat.Sw, "SolidWorks", [".sldprt", ".sldasm"]),
        ("inventor", ModelImportFormat.Inventor, "Inventor", [".ipt", ".iam"]),
        ("catia", ModelImportFormat.Catia, "CATIA", [".catpart", ".catproduct"]),
        ("solidedge", ModelImportFormat.SolidEdge, "Solid Edge", [".par", ".psm"]),
        ("3dxml", ModelImportFormat.ThreeDXml, "3D XML", [".3dxml"]),
    ];

    private static string Words => string.Join(" | ", Table.Select(t => t.Word));

    /// <summary>Формат по слову инструмента; <c>auto</c> — по расширению <paramref name="path"/>.</summary>
    public static ModelImportFormat Parse(string format, string path)
    {
        var word = (format ?? "").Trim().ToLowerInvariant();
        if (word is not ("" or "auto"))
            return Find(Array.FindIndex(Table, t => t.Word == word), $"Неизвестный формат '{format}'. Допустимо: auto | {Words}.");
        var ext = Path.GetExtension(path ?? "").ToLowerInvariant();
        return ext is ".prt" or ".asm"
            ? throw new ArgumentException($"Расширение {ext} бывает у разных систем — задайте format: nx | creo | solidedge.")
            : Find(Array.FindIndex(Table, t => t.Extensions.Contains(ext)), $"Формат по расширению '{ext}' не определить — задайте format: {Words}.");
    }

    private static ModelImportFormat Find(int i, string error) => i >= 0 ? Table[i].Format : throw new ArgumentException(error);

    /// <summary>Название формата для ответа.</summary>
    public static string Describe(ModelImportFormat format) => Table.First(t => t.Format == format).Name;
}
