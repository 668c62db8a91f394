/*
 * Mate kinds, in an order cast directly to KOMPAS constraint types.
 */
namespace Kompas.Mcp.Core.Assemblies;

public enum MateType { Coincidence, Distance, Concentric, Parallel, Perpendicular, Angle, Tangency }
