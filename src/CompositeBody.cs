/*
 * Groups box, circle and rounded-rect collider ids under one combined PhysicsBody, pooled in a
 * list the caller owns. Reset empties an entry and marks it destroyed, and CreateNewComposite
 * hands back the first destroyed entry before allocating a new one.
 */
using BoplFixedMath;
using System.Collections.Generic;

public class CompositeBody
{
    public PhysicsBody combinedBody;
    public Vec2 position;
    public List<int> circleIds;
    public List<int> boxIds;
    public List<int> roundedRectIds;
    public bool IsDestroyed;

    /// <summary>
    /// Private so that instances come only from CreateNewComposite, which adds each new one to the
    /// pool.
    /// </summary>
    private CompositeBody()
    {
        boxIds = new List<int>(10);
        circleIds = new List<int>(10);
        roundedRectIds = new List<int>(10);
        IsDestroyed = false;
    }

    public void Reset()
    {
        circleIds.Clear();
        roundedRectIds.Clear();
        boxIds.Clear();
        IsDestroyed = true;
        position = new Vec2();
        combinedBody = new PhysicsBody();
    }
    public int BodyCount()
    {
        return boxIds.Count + circleIds.Count + roundedRectIds.Count;
    }

    public static CompositeBody CreateNewComposite(List<CompositeBody> composites)
    {
        CompositeBody obj = null;
        for (int i = 0; i < composites.Count; i++)
        {
            if (composites[i].IsDestroyed)
            {
                // A reused entry keeps whatever state Reset left it in.
                obj = composites[i];
                obj.IsDestroyed = false;
                return obj;
            }
        }
        if (obj == null)
        {
            obj = new CompositeBody();
            composites.Add(obj);
        }

        return obj;
    }
}
