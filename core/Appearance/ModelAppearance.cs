namespace Kompas.Mcp.Core.Appearance;

/// <summary>
/// Оформление модели: цвет документа (#RRGGBB), прозрачность 0…1, объекты со своим цветом,
/// есть ли текстуры и вырезы.
/// </summary>
public sealed record ModelAppearance(
    string Color,
    double Transparency,
    IReadOnlyList<ColoredObject> Objects,
    bool HasTextures,
    bool HasCutouts);
