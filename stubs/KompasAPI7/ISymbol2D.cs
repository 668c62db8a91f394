// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Обозначение на виде: размер, шероховатость, выноска, центровая, линия разреза, штриховка.</summary>
public partial interface ISymbol2D : IDrawingObject
{
    ksSymbol2DTypeEnum SymbolType { get; }

    /// <summary>Опорные точки x, y, … в СК вида; у Ø/R — центр и точка окружности.</summary>
    double[] Points { get; }

    /// <summary>Вариант: ориентация размера, тип угла, вид обработки, полка, сторона стрелок.</summary>
    int Style { get; set; }

    /// <summary>Текст; у размера — номинал вручную ("" — измеренный).</summary>
    string Text { get; set; }

    string Prefix { get; set; }
    string Suffix { get; set; }

    /// <summary>"H9" или "+0.1/-0.2".</summary>
    string Tolerance { get; set; }

    /// <summary>«(√)» у неуказанной шероховатости.</summary>
    bool AddSign { get; set; }

    /// <summary>Размер, мм или градусы.</summary>
    double Value { get; }

    /// <summary>Окружность или дуга привязки; null — размер свободный.</summary>
    IDrawingObject? BaseObject { get; }
}
