namespace Kompas.Mcp.Core.Modeling;

/// <summary>Режим вставки фрагмента.</summary>
public enum FragmentPlaceMode { Reference, Copy, Local, Explode }
