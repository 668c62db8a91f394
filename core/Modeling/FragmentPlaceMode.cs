namespace Kompas.Mcp.Core.Modeling;

/// <summary>Как фрагмент вставляется в 2D-документ.</summary>
public enum FragmentPlaceMode
{
    /// <summary>Ссылка на файл.</summary>
    Reference,
    /// <summary>Копия в документе.</summary>
    Copy,
    /// <summary>Локальная вставка документа.</summary>
    Local,
    /// <summary>Россыпь примитивов без связи с файлом.</summary>
    Explode,
}
