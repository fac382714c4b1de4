/*
 * Orders AABBs by their minimum corner on one axis, x or y, so they can serve as the sort key for
 * axis-sorted box lists.
 */
using BoplFixedMath;
using System.Collections.Generic;

public class AABBXComparer : IComparer<AABB>
{
    public int Compare(AABB a, AABB b)
    {
        int c = Fix.Sign(a.min.x - b.min.x);
        if (c == 0)
        {
            // When the coordinates are equal, shape and then id decide the order, so boxes that
            // differ in either never compare as equal.
            c = a.shape - b.shape;
            if (c != 0)
                return c;
            return a.id - b.id;
        }
        

        return c;
    }
}
public class AABBYComparer : IComparer<AABB>
{
    public int Compare(AABB a, AABB b)
    {
        int c = Fix.Sign(a.min.y - b.min.y);
        if (c == 0)
        {
            c = a.shape - b.shape;
            if (c != 0)
                return c;
            return a.id - b.id;
        }

        return c;
    }
}
