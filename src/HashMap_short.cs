/*
 * Same chained hash map as the int version but storing short values: buckets give each chain's
 * first entry index, next links entries, and -1 ends a chain. Removed slots form a free list
 * through next, headed by deletedInd and counted by unfilledEntries, which Add drains before using
 * a fresh slot at entryCount. Capacity is fixed at construction, so the count of live keys must
 * stay within it. CopyTo copies every field and array into another map of the same sizes.
 */
using System;
public class HashMap_short
{
    protected int deletedInd = -1;//the index of the deleted indicie that can be reused

    public short[] values;
    public int[] keys;
    public int[] next;
    public int[] buckets;

    public int entryCount;//the amount of entries that have been filled

    protected int capacity;//the current capacity of the backed lists
    protected int unfilledEntries = 0;//the amount of unfilled entires
    /// <summary>
    /// Copies into the recipient's existing arrays, which must be at least as long as this map's
    /// buckets and capacity.
    /// </summary>
    public void CopyTo(HashMap_short recepient)
    {
        recepient.capacity = this.capacity;
        recepient.deletedInd = this.deletedInd;
        recepient.unfilledEntries = this.unfilledEntries;
        recepient.entryCount = this.entryCount;
        Array.Copy(buckets, recepient.buckets, buckets.Length);
        Array.Copy(values, recepient.values, capacity);
        Array.Copy(keys, recepient.keys, capacity);
        Array.Copy(next, recepient.next, capacity);
    }
    public HashMap_short(int capacity, int bucketCount)
    {
        this.capacity = capacity;
        values = new short[capacity];
        keys = new int[capacity];
        next = new int[capacity];
        for(int i = 0; i < capacity; i++)
        {
            next[i] = -1;
        }
        buckets = new int[bucketCount];
        for(int i = 0; i < bucketCount; i++)
        {
            buckets[i] = -1;
        }
    }
    public void Add(int key, short value)
    {
        // Masking with Int32.MaxValue keeps the bucket index non-negative; with 8 buckets, key -3
        // becomes 2147483645 and lands in bucket 5, the same as key 13.
        int hashedKey = (HashFun(key) & Int32.MaxValue) % buckets.Length;
        int firstItemIndex = buckets[hashedKey];
        int i = firstItemIndex;
        while (i >= 0)
        {
            // A key already present gets its value replaced in place.
            if (key == keys[i])
            {
                values[i] = value;
                return;
            }
            i = next[i];
        }
        int index;
        if (unfilledEntries > 0)
        {
            // A freed slot is taken from the head of the free list before any unused slot past
            // entryCount.
            index = deletedInd;
            deletedInd = next[deletedInd];
            unfilledEntries--;
        }
        else
        {
            index = entryCount;
            entryCount++;
        }
        // New entries are inserted at the front of the bucket's chain.
        next[index] = firstItemIndex;
        keys[index] = key;
        values[index] = value;
        buckets[hashedKey] = index;
    }
    public bool ContainsKey(int key)
    {
        return GetIndex(key) >= 0;
    }
    public int GetIndex(int key)
    {
        int hash = HashFun(key);
        hash = (hash & Int32.MaxValue) % buckets.Length;
        int curI = buckets[hash];
        while (curI >= 0)
        {
            if (key == keys[curI])
            {
                return curI;
            }
            curI = next[curI];
        }
        return -1;
    }
    public bool TryGetValue(int key, out short value)
    {
        int index = GetIndex(key);
        // A missing key yields -1 in the out value, which can also be a stored value, so callers
        // must check the return.
        value = -1;
        if (index < 0)
        {
            return false;
        }
        value = values[index];
        return true;
    }
    public bool Remove(int key)
    {
        int hash = HashFun(key);
        hash = (hash & Int32.MaxValue) % buckets.Length;
        int curInd = buckets[hash];
        int prevInd = -1;
        while (curInd >= 0)
        {
            if (key == keys[curInd])
            {
                //the next of the item before the removed becomes the next of the removed, or if there is no prev, the current item is set as the first item in a bucket
                if (prevInd < 0)
                {
                    buckets[hash] = next[curInd];
                }
                else
                {
                    next[prevInd] = next[curInd];
                }
                // The removed slot becomes the new free-list head, with its old key and value
                // cleared to zero.
                next[curInd] = deletedInd;
                keys[curInd] = 0;
                values[curInd] = 0;
                deletedInd = curInd;
                unfilledEntries++;
                return true;
            }
            prevInd = curInd;
            curInd = next[curInd];
        }
        return false;
    }
    public void Clear()
    {
        // Slots at or beyond entryCount were never written, so only the first entryCount keys and
        // values need clearing.
        Array.Clear(keys, 0, entryCount);
        Array.Clear(values, 0, entryCount);
        deletedInd = -1;
        unfilledEntries = 0;
        entryCount = 0;
        for (int i = 0; i < capacity; i++)
        {
            next[i] = -1;
        }
        for (int i = 0; i < buckets.Length; i++)
        {
            buckets[i] = -1;
        }
    }
    private int HashFun(int key)
    {
        return key;
    }
}
