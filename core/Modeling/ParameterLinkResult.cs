namespace Kompas.Mcp.Core.Modeling;

/// <summary>
/// Связь после перестроения: Expression — что просили, Actual — что осталось в модели,
/// Applied — КОМПАС принял выражение.
/// </summary>
public sealed record ParameterLinkResult(
    int FeatureIndex,
    string FeatureName,
    string Parameter,
    string Expression,
    string Actual,
    double Value,
    bool Applied);
