namespace Kompas.Mcp.Core.Validation;

/// <summary>Операция (<paramref name="What"/>) не должна менять ни число тел, ни объём.</summary>
public sealed record GeometryUnchanged(string What) : BuildExpectation;
