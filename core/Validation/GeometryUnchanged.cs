namespace Kompas.Mcp.Core.Validation;

/// <summary>Операция What не меняет ни тел, ни объёма.</summary>
public sealed record GeometryUnchanged(string What) : BuildExpectation;
