using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Исполнение: индекс, номер (у варианта — имя), полное обозначение, вид, габарит (null — не прочитан).</summary>
public sealed record EmbodimentInfo(int Index, string Number, string FullMarking, EmbodimentKind Kind, BoundingBox? Box = null);
