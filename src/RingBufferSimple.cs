/*
 * Stores values in a fixed-size ring with no destruction or rebalancing, where Add overwrites the
 * slot at current and then advances it, wrapping to zero.
 */
using UnityEngine;

public class RingBufferSimple<T>
{
    int size;
    int current;
    public T[] array;

    public RingBufferSimple(int bufferSize)
    {
        size = bufferSize;
        array = new T[bufferSize];
    }

    public T Current()
    {
        return array[current];
    }

    public int Length { get { return size; } }

    public T this[int i]
    {
        get
        {
            return array[i];
        }
        set
        {
            array[i] = value;
        }
    }

    public void Add(T newObj)
    {
        // The value being replaced is simply dropped.
        array[current] = newObj;
        current = (current + 1) % size;
    }
}
