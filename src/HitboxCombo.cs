/*
 * Builds extra physics boxes for a player from a list of offset and extent definitions and keeps
 * them attached to the player. SpawnHitboxesIfNotYetSpawned must run first; the activate,
 * reposition and sync methods index into the list it creates. Each spawned box is also put in the
 * matching slot of PlayerCollision.ignoredCollider, which stops the player colliding with its own
 * boxes. Every spawned box's Hitbox gets a back reference to this combo.
 */
using BoplFixedMath;
using System.Collections.Generic;
using UnityEngine;

public class HitboxCombo : MonoBehaviour
{
    [System.Serializable]
    public struct Box
    {
        /// <summary>
        /// Offset from the owner's position, in unscaled and unrotated local space.
        /// </summary>
        public Vec2 offset;
        /// <summary>
        /// Half-sizes: the gizmo corners are the center plus or minus each extent.
        /// </summary>
        public Vec2 extents;
    }

    public List<Box> hitBoxDefinitions; // 'hitbox definitions', the size and offset of all the hitboxes
    public DPhysicsBox hitboxPrefab;
    List<DPhysicsBox> physicsBoxes;

    FixTransform fixtrans;
    PlayerCollision playerCol;

    public void SpawnHitboxesIfNotYetSpawned(int playerId)
    {
        int i;
        // already spawned
        if (this.physicsBoxes != null) return;

        this.physicsBoxes = new List<DPhysicsBox>();
        for (i = 0; i < hitBoxDefinitions.Count; i++)
        {
            Box box = hitBoxDefinitions[i];
            // Boxes start at the unrotated and unscaled offset; UpdateHitBoxPositionsAndScale
            // applies rotation and scale later.
            DPhysicsBox newDPB = FixTransform.InstantiateFixed(hitboxPrefab, fixtrans.position + box.offset, 0);
            newDPB.SetExtents(box.extents);
            newDPB.ManualInit();
            physicsBoxes.Add(newDPB);

            // The slot is picked by definition index, so ignoredCollider needs at least as many
            // slots as there are definitions.
            playerCol.ignoredCollider[i] = newDPB;
        }
        for (i = 0; i < physicsBoxes.Count; i++)
        {
            // The prefab must carry a Hitbox component; this loop assumes GetComponent finds one.
            physicsBoxes[i].GetComponent<Hitbox>().Initialize(this, playerId);
        }
    }

    public bool AreHitboxesActive()
    {
        // Only the first box is checked, since SetActiveHitboxes switches all boxes together; at
        // least one definition is required.
        return physicsBoxes[0].gameObject.activeSelf;
    }

    public void SetActiveHitboxes(bool active)
    {
        for (int i = 0; i < physicsBoxes.Count; i++)
        {
            physicsBoxes[i].gameObject.SetActive(active);
        }
    }

    public void UpdateHitBoxPositionsAndScale()
    {
        for (int i = 0; i < physicsBoxes.Count; i++)
        {
            Box box = hitBoxDefinitions[i];
            // Multiplying by the unit right vector as a complex number rotates the scaled offset.
            // Example: offset (1,0), scale 2, right (0,1) gives (0,2) from the owner.
            physicsBoxes[i].position = fixtrans.position + Vec2.ComplexMul(box.offset * fixtrans.Scale, fixtrans.right);
            physicsBoxes[i].rotation = fixtrans.rotation;
            // Scale is assigned only when it has changed.
            if (physicsBoxes[i].Scale != fixtrans.Scale)
                physicsBoxes[i].Scale = fixtrans.Scale;
        }
    }

    public void SyncPhysicsPosition()
    {
        for (int i = 0; i < physicsBoxes.Count; i++)
        {
            physicsBoxes[i].UpdatePhysicsPositions();
        }
    }

    void OnDrawGizmos()
    {
        float scale;
        int i;

        // Before Awake has cached the FixTransform, as in edit mode, boxes are drawn at scale 1.
        scale = fixtrans == null ? 1 : (float)fixtrans.Scale;
        for (i = 0; i < hitBoxDefinitions.Count; i++)
        {
            Box hitBoxDefinition = hitBoxDefinitions[i];

            Vector3 xExtent = transform.right * (float)hitBoxDefinition.extents.x * scale;
            Vector3 yExtent = transform.up * (float)hitBoxDefinition.extents.y * scale;
            Vector3 center = transform.position + transform.rotation * (hitBoxDefinition.offset * scale);

            Vector3 topRightPoint = center + xExtent + yExtent;
            Vector3 topLeftPoint = center - xExtent + yExtent;
            Vector3 bottomRightPoint = center + xExtent - yExtent;
            Vector3 bottomLeftPoint = center - xExtent - yExtent;

            Gizmos.DrawLine(topRightPoint, topLeftPoint);
            Gizmos.DrawLine(bottomRightPoint, bottomLeftPoint);

            Gizmos.DrawLine(topLeftPoint, bottomLeftPoint);
            Gizmos.DrawLine(topRightPoint, bottomRightPoint);
        }
    }

    private void Awake()
    {
        // Both components are cached here; spawning and repositioning dereference them without
        // checks.
        fixtrans = GetComponent<FixTransform>();
        playerCol = GetComponent<PlayerCollision>();
    }
}
