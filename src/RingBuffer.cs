/*
 * Holds Unity components in a fixed-size ring where Add fills the current slot and advances it,
 * wrapping. A filled slot's GameObject is destroyed before it is overwritten, unless rebalancing
 * can first shift entries toward a free slot.
 */
using UnityEngine;

public class RingBuffer<T> where T : Component
{
    int size;
    int current; //Next element
    bool reBalance;
    T[] array;

    public RingBuffer(int bufferSize, bool reBalance = true)
    {
        size = bufferSize;
        this.reBalance = reBalance;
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
        if (array[current] != null && reBalance)
        {
            int j = current;

            // Looks for the first empty slot from current onward, wrapping. For example, with size
            // 4, current 1 and [A,B,null,C], j is 2, B moves to slot 2 and slot 1 is cleared, so
            // Add leaves [A,new,B,C].
            for (int i = 0; i < array.Length; i++)
            {
                j = (current + i) % size;

                if (array[j] == null)
                {
                    int k;
                    for (k = 0; k < i; k++)
                    {
                        array[(j - k + size) % size] = array[(j - k - 1 + size) % size];
                    }
                    array[current] = default(T);
                    break;
                }
            }
        }

        // Still filled only when no slot was empty or rebalancing is off.
        if (array[current] != null)
        {
            Updater.DestroyFix(array[current].gameObject);
        }

        array[current] = newObj;
        current = (current + 1) % size;
    }
}
