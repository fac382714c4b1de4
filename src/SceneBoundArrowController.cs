/*
 * Shows a player-coloured arrow at the screen edge for each living player who has left the
 * orthographic camera's view to the left, right or top, pointing toward them and shaking as they
 * near the blast zone. Start creates the arrows once, indexed like PlayerHandler's player list, so
 * players added later get no arrow. Update recomputes the visible bounds each frame, clamps each
 * arrow inside them and picks its direction and visibility.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class SceneBoundArrowController : MonoBehaviour
{
    [SerializeField] private float WiggleRoom = 1;
    [SerializeField] private float ArrowOffset = 2;
    [SerializeField] private float DistToShake = 2;
    [SerializeField] private float ShakeStr = 2;
    private SpriteRenderer[] SceneBoundsArrows;
    [SerializeField] private SpriteRenderer SceneBoundArrowPrefab;
    private Camera mainCam;

    void Start()
    {
        List<Player> playerList = PlayerHandler.Get().PlayerList();
        SceneBoundsArrows = new SpriteRenderer[playerList.Count];

        for (int i = 0; i < playerList.Count; ++i)
        {
            SceneBoundsArrows[i] = GameObject.Instantiate(SceneBoundArrowPrefab, Vector3.zero, Quaternion.identity);
            SceneBoundsArrows[i].enabled = false;
            SceneBoundsArrows[i].material = playerList[i].Color;
        }

        mainCam = Camera.main;
    }

    void Update()
    {
        // Edges are the camera's half-extents inset by ArrowOffset: a camera at x 0 with
        // orthographicSize 5 and aspect 16:9 has a half-width of about 8.89, so with ArrowOffset
        // 2, L is about -6.89 and R about 6.89.
        float L = mainCam.transform.position.x - mainCam.orthographicSize * mainCam.aspect + ArrowOffset;
        float R = mainCam.transform.position.x + mainCam.orthographicSize * mainCam.aspect - ArrowOffset;
        float Top = mainCam.transform.position.y + mainCam.orthographicSize - ArrowOffset;
        // The lower clamp is the water line rather than the camera bottom, and no branch shows an
        // arrow for players below the view.
        float Bottom = SceneBounds.WaterHeight;

        List<Player> playerList = PlayerHandler.Get().PlayerList();

        for (int i = 0; i < playerList.Count && i < SceneBoundsArrows.Length; ++i)
        {
            if (!playerList[i].IsAlive || playerList[i].WonThisRound)
            {
                SceneBoundsArrows[i].enabled = false;
                continue;
            }

            // clamp the arrow to inside the screen
            float x = Mathf.Clamp(playerList[i].Position.x, L, R);
            float y = Mathf.Clamp(playerList[i].Position.y, Bottom, Top);

            // 1000 keeps the shake check false when no edge branch sets a distance.
            float distToBorder = 1000f; // just some high number

            // WiggleRoom lets the player go a little past the inset edge before an arrow appears.
            // Left and right also check the top so a corner gets a diagonal arrow, and
            // distToBorder then takes the nearer of the two blast-zone edges.
            if (playerList[i].Position.x <= L - WiggleRoom)
            {
                distToBorder = playerList[i].Position.x - SceneBounds.BlastZone_XMin;
                if (playerList[i].Position.y >= Top + WiggleRoom) // checking y
                {
                    distToBorder = Mathf.Min(distToBorder, SceneBounds.BlastZone_YMax - playerList[i].Position.y);
                    SceneBoundsArrows[i].enabled = true;
                    // The sprite's up axis is turned onto the given direction; the top-only case
                    // uses Quaternion.identity and leaves it unrotated.
                    SceneBoundsArrows[i].transform.rotation = Quaternion.FromToRotation(Vector3.up, ((Vector3.left + Vector3.up) * 0.5f));
                }
                else
                {
                    SceneBoundsArrows[i].enabled = true;
                    SceneBoundsArrows[i].transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.left);
                }
            }
            else if (playerList[i].Position.x >= R + WiggleRoom)
            {
                distToBorder = SceneBounds.BlastZone_XMax - playerList[i].Position.x;
                if (playerList[i].Position.y >= Top + WiggleRoom) // checking y
                {
                    distToBorder = Mathf.Min(distToBorder, SceneBounds.BlastZone_YMax - playerList[i].Position.y);
                    SceneBoundsArrows[i].enabled = true;
                    SceneBoundsArrows[i].transform.rotation = Quaternion.FromToRotation(Vector3.up, ((Vector3.right + Vector3.up) * 0.5f));
                }
                else
                {
                    SceneBoundsArrows[i].enabled = true;
                    SceneBoundsArrows[i].transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.right);
                }

            }
            else if (playerList[i].Position.y >= Top + WiggleRoom)
            {
                distToBorder = SceneBounds.BlastZone_YMax - playerList[i].Position.y;
                SceneBoundsArrows[i].enabled = true;
                SceneBoundsArrows[i].transform.rotation = Quaternion.identity;
            }
            else
            {
                SceneBoundsArrows[i].enabled = false;
            }

            // With DistToShake 2, ShakeStr 2 and distToBorder 1, each axis gets a random 0 to 2 *
            // (2 - 1 / 2) = 3 units added; with these numbers the jitter only pushes the arrow up
            // and to the right of its clamped spot.
            if (distToBorder < DistToShake)
            {
                x += UnityEngine.Random.value * ShakeStr * (DistToShake - distToBorder / DistToShake);
                y += UnityEngine.Random.value * ShakeStr * (DistToShake - distToBorder / DistToShake);
            }
            SceneBoundsArrows[i].transform.position = new Vector2(x, y);
        }

    }
}
