// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum ksObj3dTypeEnum
{
    o3d_planeXOY = 1, o3d_planeXOZ, o3d_planeYOZ, o3d_sketch = 5, o3d_planeOffset = 14, o3d_planeAngle, o3d_plane3Points,
    o3d_axisOX = 71, o3d_axisOY, o3d_axisOZ,
    o3d_bossExtrusion = 100, o3d_cutExtrusion, o3d_bossRotated, o3d_cutRotated, o3d_bossEvolution, o3d_cutEvolution, o3d_bossLoft,
    o3d_cutLoft, o3d_fillet, o3d_chamfer, o3d_shellOperation, o3d_ribOperation, o3d_incline, o3d_meshCopy, o3d_circularCopy,
    o3d_mirrorOperation, o3d_mirrorAllOperation, o3d_hole, o3d_holeCounterbore, o3d_holeCountersink, o3d_holeConic, o3d_thread,
    o3d_block, o3d_cylinder, o3d_sphere, o3d_cone,
}
