/*
 * Checks that an extrusion length is given in exactly one way: depth, throughAll or untilFace.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Длина выдавливания — ровно одним способом.</summary>
public static class ExtrudeUntilFace
{
    public static void Validate(bool depthGiven, bool throughAll, int? untilFace)
    {
        // A null untilFace compares false here, so only a negative index that was actually given
        // throws.
        if (untilFace < 0) throw new ArgumentException($"untilFace={untilFace}: индекс грани из list_faces не бывает отрицательным.");
        // For example, depth together with throughAll counts 2 and is rejected.
        int ways = (depthGiven ? 1 : 0) + (throughAll ? 1 : 0) + (untilFace is null ? 0 : 1);
        if (ways != 1)
            throw new ArgumentException(ways == 0
                ? "Не задана длина выдавливания: передайте depth, throughAll=true или untilFace."
                : "Длина выдавливания задана несколькими способами (depth, throughAll, untilFace): оставьте один.");
    }
}
