namespace Kompas.Mcp.Core.Validation;

/// <summary>Вырез уменьшает объём.</summary>
public sealed record VolumeRemoval : BuildExpectation;
