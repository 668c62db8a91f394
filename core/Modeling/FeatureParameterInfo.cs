namespace Kompas.Mcp.Core.Modeling;

/// <summary>Параметр операции; VariableName — внутреннее имя (v15), Expression "" — без формулы.</summary>
public sealed record FeatureParameterInfo(int FeatureIndex, string FeatureName, string Parameter, string VariableName, double Value, string Expression);
