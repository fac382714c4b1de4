/*
 * Holds fixed-point constants for the camera's allowed area, the water level and the blast zone,
 * plus helpers to clamp or test positions against the camera bounds. WaterHeight is re-evaluated
 * on every read and switches to the lower level when Constants.isSpaceLevel is set.
 */
using BoplFixedMath;

public static class SceneBounds
{
    public static readonly Fix Camera_XMin = (Fix)(-97.27f);
    public static readonly Fix Camera_XMax = (Fix)(97.6f);

    public static readonly Fix Camera_YMin = -(Fix)26;
    public static readonly Fix Camera_YMax = (Fix)(40f);

    static readonly Fix waterHeight = (Fix)(-11.3f);
    static readonly Fix spaceWaterHeight = (Fix)(-50f);

    public static Fix WaterHeight => Constants.isSpaceLevel ? spaceWaterHeight : waterHeight;

    public static readonly Fix BlastZone_XMin = (Fix)(-105);
    public static readonly Fix BlastZone_XMax = (Fix)(105);
    public static readonly Fix BlastZone_YMax = (Fix)(58);

    /// <summary>
    /// Shrinks each side by offset, so an object with half-size offset stays fully inside.
    /// IsInSceneBounds below is inclusive at every edge.
    /// </summary>
    public static Vec2 ClampInsideCameraMaxBounds(Vec2 pos, Vec2 offset) {
        pos.x = Fix.Clamp(pos.x, Camera_XMin + offset.x, Camera_XMax - offset.x);
        pos.y = Fix.Clamp(pos.y, Camera_YMin + offset.y, Camera_YMax - offset.y);
        return pos;
    }
    
    public static bool IsInSceneBounds(Vec2 pos) {
        return pos.x >= Camera_XMin && pos.x <= Camera_XMax && pos.y >= Camera_YMin && pos.y <= Camera_YMax;
    }
}
