namespace Kompas.Mcp.Core.Appearance;

/// <summary>Оформление: цвет #RRGGBB, прозрачность 0…1, тела со своим цветом.</summary>
public sealed record ModelAppearance(string Color, double Transparency, IReadOnlyList<ModelAppearance.ColoredObject> Objects, bool HasTextures, bool HasCutouts)
{
    public sealed record ColoredObject(string Name, string Color, double Transparency);
}
