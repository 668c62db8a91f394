namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Вид исполнения; у варианта нет обозначения, только имя.</summary>
public enum EmbodimentKind { Embodiment, Mirror, Variant }
