namespace Kompas.Mcp.Core.Editing;

/// <summary>Правка тел целиком; зарегистрирован, инструментов у него пока нет.</summary>
public sealed class SolidEditService;
