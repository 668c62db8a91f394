namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Вид исполнения: обычное, зеркальное или вариант (без обозначения, только имя).</summary>
public enum EmbodimentKind
{
    Embodiment,
    Mirror,
    Variant,
}
