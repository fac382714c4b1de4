/*
 * Moves the object's local position in a straight line from where it was at Start to
 * deltaPosition, treated as an absolute local target, over SecondsUntilArrival, timed by
 * GameTime.DeltaTime with the attached IPlayerIdHolder.
 */
using UnityEngine;

public class LerpToPos : MonoBehaviour
{
    public Vector3 deltaPosition;
    Vector3 origin;
    public float SecondsUntilArrival;
    bool moveTowardsPos;

    float timePassed;
    IPlayerIdHolder idHolder;

    private void Awake() {
        idHolder = GetComponent<IPlayerIdHolder>();
    }

    // Start is called before the first frame update
    void Start()
    {
        moveTowardsPos = false;
        timePassed = 0;
        origin = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        timePassed += GameTime.DeltaTime(idHolder);
        if (moveTowardsPos)
        {
            // The fraction is capped at 1 so the object stops at the target; with
            // SecondsUntilArrival 2 and 1 second passed, it sits halfway.
            float x = Mathf.Lerp(origin.x, deltaPosition.x, Mathf.Min(timePassed/SecondsUntilArrival, 1));
            float y = Mathf.Lerp(origin.y, deltaPosition.y, Mathf.Min(timePassed/SecondsUntilArrival, 1));
            transform.localPosition = new Vector3(x, y, transform.localPosition.z);
        }
        else
        {
            // The timer stays at zero until movement is switched on, so each approach starts its
            // interpolation from the beginning.
            timePassed = 0;
        }
    }

    public void resetPosition()
    {
        timePassed = 0;
        transform.localPosition = origin;
        moveTowardsPos = false;
    }

    /// <summary>
    /// Switching movement off leaves the object where it is; resetPosition is what snaps it back to
    /// origin.
    /// </summary>
    public void setMoveTowardsPos(bool moveTowardsPos)
    {
        this.moveTowardsPos = moveTowardsPos;
    }

    bool hasArrived()
    {
        return Vector3.Distance(transform.localPosition, deltaPosition) < 0.001f;
    }

    bool isAtOrigin()
    {
        return Vector3.Distance(transform.localPosition, origin) < 0.001f;
    }
}
