/*
 * Stores two integer ids together as one value.
 */
using BoplFixedMath;
using UnityEngine;

public struct IdPair
{
    public int id1, id2;

    public IdPair(int id1, int id2)
    {
        this.id1 = id1;
        this.id2 = id2;
    }
}
