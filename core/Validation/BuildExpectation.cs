namespace Kompas.Mcp.Core.Validation;

/// <summary>Чего операция должна достичь.</summary>
public abstract record BuildExpectation;
