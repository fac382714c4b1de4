/// <summary>
/// Holds the owning player's id and the duplication settings: pattern, spacing, angle and clone
/// count, which defaults to 4.
/// </summary>
public class Item : UnityEngine.MonoBehaviour {
    public int OwnerId {
        get {
            return this.ownerId;
        }
        set {
            this.ownerId = value;
        }
    }

    private int ownerId;
    public DuplicatePattern duplicatePattern;
    public BoplFixedMath.Fix duplicate_spacing;
    public BoplFixedMath.Fix duplicate_angle;
    public int nrOfClonesWhenDuplicated = 4;
}
