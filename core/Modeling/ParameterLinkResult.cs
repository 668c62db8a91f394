namespace Kompas.Mcp.Core.Modeling;

/// <summary>Связь после перестроения; Actual — что осталось в модели.</summary>
public sealed record ParameterLinkResult(int FeatureIndex, string FeatureName, string Parameter, string Expression, string Actual, double Value, bool Applied);
