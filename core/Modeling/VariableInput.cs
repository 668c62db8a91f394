namespace Kompas.Mcp.Core.Modeling;

/// <summary>Переменная в пакете set_variable, как её прислал клиент; признак null — не менять.</summary>
public sealed record VariableInput(
    string? Name,
    string? Expression,
    string? Note = null,
    bool? External = null,
    bool? Information = null);
