/// <summary>
/// Scales time per player for a time-stop effect. The shared PlayerTimeScale multiplies the frame
/// delta and the simulation delta for players not flagged isProtectedFromTimeStop. Protected
/// players, ids with no player and null holders get the delta unscaled. The IPlayerIdHolder
/// overloads resolve the id and pass it to the int overloads, and time counts as stopped once the
/// scale drops below 0.01.
/// </summary>
public class GameTime {
    public static bool IsTimeStopped() {
        return PlayerTimeScale < (BoplFixedMath.Fix)0.01f;
    }

    public static bool IsTimeStoppedFor(int playerId) {
        // The environmental id is never treated as stopped, whatever the scale is.
        if (playerId == Constants.ENVIRONMENTAL_PLAYER_ID)
            return false;

        return IsTimeStopped() && !PlayerHandler.Get().GetPlayer(playerId).isProtectedFromTimeStop;
    }

    public static float DeltaTime(int id) {
        if (PlayerHandler.Get().GetPlayer(id) == null)
            return UnityEngine.Time.deltaTime;
        if (!PlayerHandler.Get().GetPlayer(id).isProtectedFromTimeStop) {
            return UnityEngine.Time.deltaTime * (float)PlayerTimeScale;
        } else {
            return UnityEngine.Time.deltaTime;
        }
    }

    /// <summary>
    /// One value is shared by every caller and starts at One, so deltas pass through unchanged
    /// until it is set; at scale 0.5 an unprotected player's FixedTimeStep of 1/60 becomes 1/120.
    /// </summary>
    public static BoplFixedMath.Fix PlayerTimeScale { get; set; } = BoplFixedMath.Fix.One;

    public static BoplFixedMath.Fix FixedDeltaTime(int id, BoplFixedMath.Fix simDeltaTime) {
        if (PlayerHandler.Get().GetPlayer(id) == null)
            return simDeltaTime;
        if (!PlayerHandler.Get().GetPlayer(id).isProtectedFromTimeStop) {
            return simDeltaTime * PlayerTimeScale;
        } else {
            return simDeltaTime;
        }
    }

    public static BoplFixedMath.Fix FixedDeltaTime(IPlayerIdHolder idHolder, BoplFixedMath.Fix simDeltaTime) {
        if (idHolder == null)
            return simDeltaTime;
        return FixedDeltaTime(idHolder.GetPlayerId(), simDeltaTime);
    }

    public static float DeltaTime(IPlayerIdHolder idHolder) {
        if (idHolder == null)
            return UnityEngine.Time.deltaTime;
        return DeltaTime(idHolder.GetPlayerId());
    }

    /// <summary>
    /// Sixty simulation steps make one second of game time.
    /// </summary>
    public static readonly BoplFixedMath.Fix FixedTimeStep = BoplFixedMath.Fix.One/60;
}
