namespace Kompas.Mcp.Core.Conversion;

/// <summary>Разбор и названия форматов импорта 3D-моделей.</summary>
public static class ModelImportFormats
{
    // in ModelImportFormat order: word|name|extensions. .prt/.asm are absent on purpose: NX, Creo and Solid Edge share them.
    private static readonly string[][] Table = [.. new[]
    {
        "step|STEP|.step .stp", "iges|IGES|.iges .igs", "sat|ACIS (SAT)|.sat .sab", "xt|Parasolid (X_T)|.x_t .x_b", "stl|STL|.stl",
        "c3d|C3D|.c3d", "jt|JT|.jt", "obj|OBJ|.obj", "nx|NX|", "creo|Creo|", "sw|SolidWorks|.sldprt .sldasm", "inventor|Inventor|.ipt .iam",
        "catia|CATIA|.catpart .catproduct", "solidedge|Solid Edge|.par .psm", "3dxml|3D XML|.3dxml",
    }.Select(row => row.Split('|'))];

    private static string Words => string.Join(" | ", Table.Select(t => t[0]));

    /// <summary>Формат по слову инструмента; <c>auto</c> — по расширению <paramref name="path"/>.</summary>
    public static ModelImportFormat Parse(string format, string path)
    {
        var word = (format ?? "").Trim().ToLowerInvariant();
        if (word is not ("" or "auto"))
            return Find(Array.FindIndex(Table, t => t[0] == word), $"Неизвестный формат '{format}'. Допустимо: auto | {Words}.");
        var ext = Path.GetExtension(path ?? "").ToLowerInvariant();
        return ext is ".prt" or ".asm"
            ? throw new ArgumentException($"Расширение {ext} бывает у разных систем — задайте format: nx | creo | solidedge.")
            : Find(Array.FindIndex(Table, t => ext.Length > 0 && t[2].Split(' ').Contains(ext)), $"Формат по расширению '{ext}' не определить — задайте format: {Words}.");
    }

    private static ModelImportFormat Find(int i, string error) => i >= 0 ? (ModelImportFormat)i : throw new ArgumentException(error);

    /// <summary>Название формата для ответа.</summary>
    public static string Describe(ModelImportFormat format) => Table[(int)format][1];
}
