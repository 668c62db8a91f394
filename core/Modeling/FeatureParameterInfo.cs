namespace Kompas.Mcp.Core.Modeling;

/// <summary>
/// Параметр операции дерева: узел, имя параметра, внутреннее имя (v15), значение и выражение
/// ("" — число без формулы).
/// </summary>
public sealed record FeatureParameterInfo(
    int FeatureIndex,
    string FeatureName,
    string Parameter,
    string VariableName,
    double Value,
    string Expression);
