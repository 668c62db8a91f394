namespace Kompas.Mcp.Core.Editing;

/// <summary>Правка граней тела; зарегистрирован, инструментов у него пока нет.</summary>
public sealed class FaceEditService;
