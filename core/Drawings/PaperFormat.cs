namespace Kompas.Mcp.Core.Drawings;

/// <summary>Формат листа: стандартный или пользовательский (user).</summary>
public enum PaperFormat { A0, A1, A2, A3, A4, A5, User }
