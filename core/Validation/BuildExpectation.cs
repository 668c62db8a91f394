namespace Kompas.Mcp.Core.Validation;

/// <summary>Чего операция должна достичь — с этим сверяется результат построения.</summary>
public abstract record BuildExpectation;
