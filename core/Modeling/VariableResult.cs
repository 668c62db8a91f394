namespace Kompas.Mcp.Core.Modeling;

/// <summary>Переменная после перестроения: значение, признаки, создана ли она и ведёт ли что-нибудь.</summary>
public sealed record VariableResult(
    string Name,
    double Value,
    bool External,
    bool Information,
    bool Created,
    bool Unused);
