/*
 * Places two wave particle systems where a body's rotated bounding rectangle crosses the water
 * line. Each frame it takes the four corners, orders them by height and counts how many lie below
 * the water. From that count it picks the two edges that cross the line and intersects them with
 * it. The points are then snapped onto the rectangle and pushed outward. The waves stop when the
 * body is wholly above or below the water, or when the crossing is narrower than DespawnOffset.
 * They also pause during time stops, and nothing runs on space levels.
 */
using UnityEngine;
using BoplFixedMath;

public class WaterWaves : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem WavePrefab;
    [SerializeField]
    private float waveOffsetY = -0.2f, waveOffsetX = 0.2f;

    private ParticleSystem waveLeft;
    private ParticleSystem waveRight;
    private BoplBody body;
    private StickyRoundedRectangle rect;
    private Vector2 leftPos;
    private Vector2 rightPos;
    private BoxCollider2D col;

    Vector2[] rectCorners = new Vector2[4];
    int[] orderedIndices = new int[] { 0, 1, 2, 3 };

    [SerializeField]
    float DespawnOffset = 0.3f;

    void Awake()
    {
        body = GetComponent<BoplBody>();
        rect = GetComponent<StickyRoundedRectangle>();
    }


    private void Start()
    {
        if(Constants.isSpaceLevel)
        {
            return;
        }

        // leftPos and rightPos are still (0,0) here; Update moves the waves into place.
        waveRight = Instantiate(WavePrefab, rightPos, Quaternion.identity);
        waveLeft = Instantiate(WavePrefab, leftPos, Quaternion.identity);
        // Negating the x scale mirrors the left wave so that it faces the other way.
        waveLeft.transform.localScale = new Vector3(
            waveLeft.transform.localScale.x * -1, waveLeft.transform.localScale.y , waveLeft.transform.localScale.z);
    }

    private void OnDestroy()
    {
        // On space levels the waves are never created, so they may be null.
        if(waveRight != null)
        {
            Destroy(waveRight.gameObject);
        }
        if (waveLeft != null)
        {
            Destroy(waveLeft.gameObject);
        }
    }

    private void Update()
    {
        if (Constants.isSpaceLevel)
        {
            return;
        }

        // The waves pause while time is stopped and carry on from where they were when it resumes.
        if (!waveRight.isPaused && GameTime.IsTimeStopped())
        {
            waveRight.Pause();
        }
        else if (waveRight.isPaused && !GameTime.IsTimeStopped())
        {
            waveRight.Play();
        }


        if (!waveLeft.isPaused && GameTime.IsTimeStopped())
        {
            waveLeft.Pause();
        }
        else if (waveLeft.isPaused && !GameTime.IsTimeStopped())
        {
            waveLeft.Play();
        }


        float waterHeight = (float)Constants.WATER_HEIGHT;
        var bounds = rect.GetBoundingRect();
        rectCorners[0] = (Vector2)bounds.tl;
        rectCorners[1] = (Vector2)bounds.tr;
        rectCorners[2] = (Vector2)bounds.br;
        rectCorners[3] = (Vector2)bounds.bl;

        //order by y
        bubbleSort(orderedIndices, rectCorners);

        int firstDowm = 0;
        // This ends as the number of corners strictly below the water line, because the indices
        // are sorted by ascending y.
        for(; firstDowm < rectCorners.Length; firstDowm++)
        {
            if (rectCorners[orderedIndices[firstDowm]].y >= waterHeight)
            {
                break;
            }
        }

        //every value is on the same side of the water line
        if(firstDowm == 0 || firstDowm == 4)
        {
            waveLeft.Stop();
            waveRight.Stop();
            return;
        }

        Vector2 Ltop, Lbottom, Rtop, Rbottom;
        // With two corners below, the two lower corners are split into left and right by x, and
        // the upper two are swapped if they come out in the wrong order. Each edge runs from a
        // corner below the water to one at or above it.
        if (firstDowm == 2)
        {
            if (rectCorners[orderedIndices[0]].x < rectCorners[orderedIndices[1]].x)
            {
                Lbottom = rectCorners[orderedIndices[0]];
                Rbottom = rectCorners[orderedIndices[1]];
                Ltop = rectCorners[orderedIndices[2]];
                Rtop = rectCorners[orderedIndices[3]];
            }
            else
            {
                Lbottom = rectCorners[orderedIndices[1]];
                Rbottom = rectCorners[orderedIndices[0]];
                Ltop = rectCorners[orderedIndices[3]];
                Rtop = rectCorners[orderedIndices[2]];
            }

            if (Rtop.x < Ltop.x)
            {
                var swap = Rtop;
                Rtop = Ltop;
                Ltop = swap;
            }

        }
        else
        {

            // With one corner below, or one at or above, that lone corner is the shared end of
            // both crossing edges. The two middle corners give the other ends, ordered by x.
            var tp = firstDowm == 3 ? rectCorners[orderedIndices[3]] : rectCorners[orderedIndices[0]];

            Ltop = Lbottom = Rtop = Rbottom = tp;
            if (rectCorners[orderedIndices[1]].x <= rectCorners[orderedIndices[2]].x)
            {
                Ltop = rectCorners[orderedIndices[1]];
                Rtop = rectCorners[orderedIndices[2]];
            }
            else
            {
                Rtop = rectCorners[orderedIndices[1]];
                Ltop = rectCorners[orderedIndices[2]];
            }
        }

        Ltop -= Lbottom;
        // Finds where the edge meets the line: x = x0 + dx · (h - y0) / dy. Bottom (0,-1) and top
        // (2,1) at h = 0 give 1. The ends lie on opposite sides of the line, so dy is not zero.
        leftPos.x = (Ltop.x * (waterHeight - Lbottom.y)) / Ltop.y + Lbottom.x;
        leftPos.y = waterHeight;


        Rtop -= Rbottom;
        rightPos.x = (Rtop.x * (waterHeight - Rbottom.y)) / Rtop.y + Rbottom.x;
        rightPos.y = waterHeight;

        // Snapping moves the points onto the rectangle's actual outline, and the y values are
        // reset to the water line just after.
        leftPos = (Vector2)rect.GetClosestPoint((Vec2)leftPos);
        rightPos = (Vector2)rect.GetClosestPoint((Vec2)rightPos);

        //might slightly interpolate the wrong way if rect is rotated
        leftPos.y = waterHeight;
        rightPos.y = waterHeight;

        // The wave points are lowered and pushed outward horizontally, away from each other.
        rightPos.y += waveOffsetY;
        leftPos.y += waveOffsetY;
        rightPos.x += waveOffsetX;
        leftPos.x -= waveOffsetX;

        waveLeft.transform.position = leftPos;
        waveRight.transform.position = rightPos;

        // When the two crossings are too close together, both waves stop, for example when only a
        // corner dips into the water.
        if (rightPos.x - leftPos.x < DespawnOffset)
        {
            waveLeft.Stop();
            waveRight.Stop();
            return;
        }

        if (waveLeft.isStopped)
        {
            waveLeft.Play();
        }

        if (waveRight.isStopped)
        {
            waveRight.Play();
        }
    }

    /// <summary>
    /// Sorts the indices by ascending y of the corners they point to, using n - 1 full passes; with
    /// 4 entries that is 3 passes of 3 comparisons.
    /// </summary>
    void bubbleSort(int[] a, Vector2[] b)
    {
        for (int i = 0; i <= a.Length - 2; i++)
        {
            for (int j = 0; j <= a.Length - 2; j++)
            {
                int temp=0;
                if (b[a[j]].y > b[a[j+1]].y)
                {
                    temp = a[j+1];
                    a[j + 1] = a[j];
                    a[j] = temp;
                }
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(leftPos, 0.4f);
        Gizmos.DrawSphere(rightPos, 0.4f);
    }
}
