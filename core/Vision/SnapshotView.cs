namespace Kompas.Mcp.Core.Vision;

/// <summary>Ракурс снимка в СК модели; Current — как повёрнуто окно.</summary>
public enum SnapshotView { Current, Front, Rear, Top, Bottom, Left, Right, Iso }
