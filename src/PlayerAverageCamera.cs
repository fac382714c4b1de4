/*
 * Each late frame, moves an orthographic camera toward the living players and zooms to keep them
 * framed. The target is the players' average position, or the midpoint of their x extent when
 * useMinMaxForCameraX is set. The camera is blended toward that target with a time-scaled weight,
 * clamped to SceneBounds and snapped to the pixel grid. The orthographic size is blended the same
 * way toward the players' spread plus a margin, limited to MIN_ZOOM..MAX_ZOOM.
 */
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable 0219

public class PlayerAverageCamera : MonoBehaviour
{
    public float cameraSpeed = 1f;
    public float weight = 0.0000001f;
    [Range(0, 1)]
    public float zoomWeight = 0.1f;
    public float MIN_ZOOM = 13f, MAX_ZOOM = 25f;
    public float extraZoomRoom = 1;
    public float outsideLevelX = 1;
    public GameObject abilityList;
    public float playerSpawnWeight = 1f;
    /// <summary>
    /// Caps the unscaled frame time used for smoothing, so a long frame cannot make the camera
    /// jump. The default is about one fifteenth of a second.
    /// </summary>
    public float maxDeltaTime = 0.0666666f;
    public float pixelToUnits = 60f;
    
    private Camera camera;
    public float MinHeightAboveFloor = 0;
    public bool useMinMaxForCameraX;

    public bool UpdateX, UpdateY;
    
    void Start()
    {
        camera = GetComponent<Camera>();

        transform.position = new Vector3(0, transform.position.y, transform.position.z);
    }

    void UpdateCamera()
    {
        List<Player> allPlayers = PlayerHandler.Get().PlayerList();

        Vector2 averagePosition = new Vector2();

        float numberOfPlayers = 0f;

        float maxPosXFromCenter = float.NegativeInfinity;
        float minPosXFromCenter = float.PositiveInfinity;



        for (int i = 0; i < allPlayers.Count; i++)
        {
            if (allPlayers[i].IsAlive)
            {
                Vector2 playerPos = (Vector2)allPlayers[i].Position;

                averagePosition += playerPos;
                numberOfPlayers++;

                maxPosXFromCenter = Mathf.Max(maxPosXFromCenter, playerPos.x);
                minPosXFromCenter = Mathf.Min(minPosXFromCenter, playerPos.x);
            }
        }
        var spawns = GameSessionHandler.playerSpawns_readonly;
        
        // With no player alive, the target is the current position, so the camera holds still.
        if (numberOfPlayers > 0)
            averagePosition /= numberOfPlayers;
        else
            averagePosition = (Vector2)transform.localPosition;

	    if (useMinMaxForCameraX && numberOfPlayers > 0)
	    {
		    averagePosition = new Vector2((minPosXFromCenter + maxPosXFromCenter)*0.5f, averagePosition.y);
	    }


	    float deltaTime = Mathf.Min(maxDeltaTime, Time.unscaledDeltaTime);
        // Exponential smoothing: each frame covers the fraction weight × deltaTime of the gap to
        // the target. For example, weight 2 at 0.05 s moves the camera 10% of the way.
        Vector2 newPosition = (1 - weight * deltaTime) * (Vector2)transform.localPosition + weight * deltaTime * averagePosition;
        
        // This is half the visible width plus outsideLevelX, so the view's edge, not its centre,
        // stops at the level's x bounds.
        float extraXToBorder = camera.orthographicSize * camera.aspect + outsideLevelX;
        
        newPosition.x = Mathf.Max((float)SceneBounds.Camera_XMin + extraXToBorder, newPosition.x);
        newPosition.x = Mathf.Min((float)SceneBounds.Camera_XMax - extraXToBorder, newPosition.x);
        newPosition.x = RoundToNearestPixel(newPosition.x);
        newPosition.y = Mathf.Max((float)SceneBounds.WaterHeight + MinHeightAboveFloor, newPosition.y);
        newPosition.y = Mathf.Min((float)SceneBounds.Camera_YMax, newPosition.y);       
	    newPosition.y = RoundToNearestPixel(newPosition.y);

	    if (!UpdateX)
	    {
		    newPosition.x = transform.position.x;
	    }
		    
	    if (!UpdateY)
	    {
		    newPosition.y = transform.position.y;

	    }

	    var cameraPosition = new Vector3(newPosition.x, newPosition.y, transform.position.z);

        transform.position = cameraPosition;
        
        float deltaToLastX = 0;
        float deltaToLastY = 0;
	    
        // Spread is measured from the target average rather than from the camera. This loop counts
        // every player in the list, not only the living ones.
        for (int i = 0; i < allPlayers.Count; i++)
        {
	        Vector2 playerPos = (Vector2)allPlayers[i].Position;
            float delta = Mathf.Abs(playerPos.x - averagePosition.x);
            deltaToLastX = Mathf.Max(deltaToLastX, delta);
            delta = Mathf.Abs(playerPos.y - averagePosition.y);
            deltaToLastY = Mathf.Max(deltaToLastY, delta);
        }

        float aspectRatio = (float) Screen.width / (float) Screen.height;

        deltaToLastX *= aspectRatio;

        float newZoom = Mathf.Max(deltaToLastX, deltaToLastY);

        newZoom += extraZoomRoom;
        
        if (newZoom > MAX_ZOOM) newZoom = MAX_ZOOM;
        if (newZoom < MIN_ZOOM) newZoom = MIN_ZOOM;

        // Uses the same smoothing as the position but with zoomWeight, then clamps again so the
        // blended size stays inside the zoom range.
        float val = Mathf.Clamp((1 - zoomWeight * deltaTime) * camera.orthographicSize + zoomWeight * deltaTime * newZoom, MIN_ZOOM, MAX_ZOOM);
        if (camera.orthographicSize != val)
        {
            camera.orthographicSize = val;
        }
    }


    void LateUpdate() {
        UpdateCamera();
    }
 
    public float RoundToNearestPixel(float unityUnits)
    {
        // Snaps to multiples of 1/pixelToUnits. With 60, 1.234 becomes round(74.04) = 74, which is
        // 1.2333.
        return Mathf.Round(unityUnits * pixelToUnits) * (1f / pixelToUnits);
    }
}
