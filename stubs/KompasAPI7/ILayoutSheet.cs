// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Лист чертежа.</summary>
public partial interface ILayoutSheet
{
    /// <summary>0–5 — A0–A5, 6 — пользовательский.</summary>
    int Format { get; set; }
    bool Landscape { get; set; }

    /// <summary>Размеры, мм; у стандартного формата — по формату и ориентации.</summary>
    double Width { get; set; }
    double Height { get; set; }

    /// <summary>Текст графы основной надписи.</summary>
    string this[int column] { get; set; }
}
