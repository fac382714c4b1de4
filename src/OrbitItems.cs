/*
 * Spaces items evenly on a circle around this transform and turns the ring in each simulation
 * step. Turning happens in `UpdateSim`, which `Awake` registers with `Updater`. When
 * `AnimateInItems` is set, the items first travel from `AnimateInStartOffset` to the bottom or top
 * of the circle, and each one joins the orbit once it passes that point. After the last arrives,
 * the spin follows `rotationAnimation` and then eases into a constant `deltaRotation`. `Init`
 * relies on the spacing that `Awake` computes.
 */
using UnityEngine;
using BoplFixedMath;

public class OrbitItems : MonoUpdatable {

    public float radius = 10;
    [SerializeField]
    float wideness = 1;
    public float ItemRotationSpeed = 10;
    public bool rotateItems;
    public Transform[] items;
    bool[] ItemsArrived;
    bool fromLeft;

    public float deltaRotation;

    [SerializeField]
    AnimationCurve rotationAnimation;

    Quaternion currentRotation;

    /// <summary>
    /// A 0-to-1 ease used to blend into the steady spin.
    /// </summary>
    AnimationCurve EaseInOut01 = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [SerializeField]
    bool AnimateInItems;
    [SerializeField]
    Vector2 AnimateInStartOffset;
    [SerializeField]
    float animateInTime = 2;
    [SerializeField]
    AnimationCurve AnimateInYPos = AnimationCurve.Constant(0, 1, 1);
    /// <summary>
    /// Arc length between neighbours. Radius 10 with 4 items gives 2π·10/4 ≈ 15.7.
    /// </summary>
    float AnimateInDistanceBetweenItems;
    [SerializeField]
    float Delay;

    public override void Init() {
        if (AnimateInItems && items != null && items.Length >= 1) {
            // A negative x offset makes the entry point the bottom of the circle, with the orbit
            // measured from straight down. Otherwise the entry point is the top.
            fromLeft = AnimateInStartOffset.x < 0;

            Vector3 centerOfCircleTop = transform.position + Vector3.down * radius;
            if (!fromLeft) {
                centerOfCircleTop = transform.position + Vector3.up * radius;
            }

            Vector3 startLocation = centerOfCircleTop + (Vector3)AnimateInStartOffset;
            Vector3 dirToEnd = (centerOfCircleTop - startLocation).normalized;

            for (int i = 0; i < items.Length; i++) {
                // The items are lined up from the start point toward the entry point, one arc
                // length apart.
                items[i].position = startLocation + dirToEnd * AnimateInDistanceBetweenItems * i;
            }
        }


        // The ring starts rotated by one item step, 360/n degrees.
        currentRotation = Quaternion.Euler(0, 0, 360f / items.Length);
    }

    void Awake() {
        Updater.RegisterUpdatable(this);
        ItemsArrived = new bool[items.Length];
        AnimateInDistanceBetweenItems = radius * Mathf.PI * 2 / items.Length;
    }

    public override void UpdateSim(Fix simDeltaTime) {
        // Nothing moves until `Delay` seconds of simulation time have passed.
        if(items == null || (float)Updater.SimTimeSinceLevelLoaded < Delay) {
            return;
        }

        if (AnimateInItems && AnimateInItems && items != null && items.Length >= 1) {
            Vector3 centerOfCircleTop = transform.position + Vector3.down * radius;
            if (!fromLeft) {
                centerOfCircleTop = transform.position + Vector3.up * radius;
            }

            Vector3 arrive = centerOfCircleTop + (Vector3)AnimateInStartOffset;
            Vector3 dirToCenterFromArrive = (centerOfCircleTop - arrive).normalized;


            float animateInSpeed = AnimateInStartOffset.magnitude / animateInTime;
            for (int i = 0; i < items.Length; i++) {
                if (!ItemsArrived[i]) {
                    // Speed is offset length divided by `animateInTime`, stepped with
                    // `Time.fixedDeltaTime` rather than `simDeltaTime`.
                    items[i].position += dirToCenterFromArrive * animateInSpeed * Time.fixedDeltaTime;

                    // Progress is the distance travelled divided by |offset.x|, and the height is
                    // the entry y plus the curve. With offset (-10, 0), 5 units travelled gives
                    // 0.5.
                    float interpol = (items[i].position - arrive).magnitude / Mathf.Abs(AnimateInStartOffset.x);
                    items[i].position = new Vector3(items[i].position.x, centerOfCircleTop.y + AnimateInYPos.Evaluate(interpol), items[i].position.z);

                    // An item counts as arrived once it has passed the entry point along its
                    // travel direction, which makes the dot product negative.
                    ItemsArrived[i] = Vector3.Dot(centerOfCircleTop - items[i].position, dirToCenterFromArrive) < 0;
                }
            }
        }

        if (rotateItems) {
            for (int i = 0; i < items.Length; i++) {
                // Adds `ItemRotationSpeed` degrees per step, not scaled by time.
                items[i].transform.Rotate(Vector3.forward, ItemRotationSpeed);
            }
        }


        Quaternion deltaRotationForOneItem = Quaternion.Euler(0, 0, 360f / items.Length);
        // The slot vector starts at `currentRotation` applied to down or up, and is rotated one
        // step for each item. `wideness` shifts x by the direction's x component, so a slot at the
        // far right moves `wideness` further right.
        Vector3 firstItem = currentRotation * (fromLeft ? Vector3.down : Vector3.up) * radius;
        for (int i = 0; i < items.Length; i++) {
            // Items still travelling in are left where they are.
            if (ItemsArrived[i] || !AnimateInItems) {
                items[i].position = firstItem + transform.position + Vector3.right * wideness * Vector3.Dot(firstItem.normalized, Vector3.right);
            }
            firstItem = deltaRotationForOneItem * firstItem;
        }

        if (ItemsArrived != null && ItemsArrived.Length >= 1 && ItemsArrived[ItemsArrived.Length - 1] && AnimateInItems) {
            float animateInSpeed = AnimateInStartOffset.magnitude / animateInTime;
            // Time for one full orbit at the entry speed. Radius 10, offset length 20 and time 2
            // give speed 10 and ≈6.28 s, so about 57.3° per second, scaled by the fixed step.
            float totalOrbitTime = 2 * Mathf.PI * radius / animateInSpeed;
            float rotationSpeed = 360 / totalOrbitTime * Time.fixedDeltaTime;

            var lastkey = rotationAnimation.keys[rotationAnimation.length - 1];
            float duration = lastkey.time;
            // The curve clock starts only after the entry time plus one orbit time have passed
            // since level load.
            float normalizedCurentTime = Mathf.Max((float)Updater.SimTimeSinceLevelLoaded - animateInTime - totalOrbitTime, 0);
            float deltaRotationZ;
            if (normalizedCurentTime <= duration) {
                deltaRotationZ = rotationSpeed * rotationAnimation.Evaluate(normalizedCurentTime);
            }
            else {
                // After the curve's last key, the spin eases into `deltaRotation` per step over 2
                // seconds.
                var curveVal = EaseInOut01.Evaluate((normalizedCurentTime - duration) / 2);
                deltaRotationZ = curveVal * deltaRotation;
            }
            currentRotation = Quaternion.Euler(new Vector3(0, 0, deltaRotationZ)) * currentRotation;
        }
        // Without the entry animation, the ring turns a constant `deltaRotation` every step.
        if (!AnimateInItems) {
            float deltaRotationZ = deltaRotation;
            currentRotation = Quaternion.Euler(new Vector3(0, 0, deltaRotationZ)) * currentRotation;
        }
    }

    /// <summary>
    /// An editor preview that moves the items onto the ring starting from the transform's up
    /// direction, ignoring `currentRotation`.
    /// </summary>
    void OnDrawGizmosSelected() {
        Quaternion deltaRotationForOneItem = Quaternion.Euler(0, 0, 360f / items.Length);
        Vector3 firstItem = transform.up * radius;
        for (int i = 0; i < items.Length; i++) {
            items[i].position = firstItem + transform.position + Vector3.right * wideness * Vector3.Dot(firstItem.normalized, Vector3.right);
            firstItem = deltaRotationForOneItem * firstItem;
        }
    }
}
