// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Надпись; габарит — габарит глифов.</summary>
public partial interface IDrawingText : IDrawingObject
{
    string Str { get; }

    /// <summary>Ширина ячейки строки (с межбуквенными промежутками), мм.</summary>
    double TextLength { get; }
}
