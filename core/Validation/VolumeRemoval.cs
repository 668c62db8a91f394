namespace Kompas.Mcp.Core.Validation;

/// <summary>Вырез должен убрать материал: объём уменьшается.</summary>
public sealed record VolumeRemoval : BuildExpectation;
