/*
 * Stores colliders, bodies and parents in parallel arrays that share one index, with a dictionary
 * mapping instance id to that index. Additions append at the count; removals shift later entries
 * down one slot so order is kept, and their dictionary indices drop by one. The arrays have a
 * fixed capacity (1024 by default) and never grow.
 */
using System;
using System.Collections.Generic;

public class PhysicsBodyList<T>
{
	private int nrOfColliders;
	public T[] colliders;
	public PhysicsBody[] physicsBodies;
	public PhysicsParent[] physicsParents;
	private Dictionary<int, int> instanceIdToColliderIndex;

    public int Length {
        get {return nrOfColliders;}
    }

	/// <summary>
	/// Throws KeyNotFoundException for an id that was never added or was already removed.
	/// </summary>
	public int ColliderIndex(int id)
	{
		return this.instanceIdToColliderIndex[id];
	}

	public PhysicsBodyList()
	{
		this.colliders = new T[1024];
		this.physicsParents = new PhysicsParent[1024];
		this.instanceIdToColliderIndex = new Dictionary<int, int>(1024);
		this.physicsBodies = new PhysicsBody[1024];
	}

	public PhysicsBodyList(int capacity)
	{
		this.colliders = new T[capacity];
		this.physicsParents = new PhysicsParent[capacity];
		this.instanceIdToColliderIndex = new Dictionary<int, int>(capacity);
		this.physicsBodies = new PhysicsBody[capacity];
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate instance id; writing past capacity throws
	/// IndexOutOfRangeException.
	/// </summary>
	public void AddCollider(PhysicsParent obj, T collider)
	{
		this.colliders[this.nrOfColliders] = collider;
		this.physicsParents[this.nrOfColliders] = obj;
		this.instanceIdToColliderIndex.Add(obj.instanceId, this.nrOfColliders);
		this.nrOfColliders++;
	}

	public void UpdateCollider(PhysicsParent obj, T collider)
	{
		this.colliders[this.instanceIdToColliderIndex[obj.instanceId]] = collider;
	}

	/// <summary>
	/// Example: with 4 entries, removing index 1 decrements the indices of entries 2 and 3, copies
	/// them into slots 1 and 2, and clears slot 3.
	/// </summary>
	public void RemoveCollider(PhysicsParent obj)
	{
		int removedIndex = this.instanceIdToColliderIndex[obj.instanceId];
		this.instanceIdToColliderIndex.Remove(obj.instanceId);
		if (this.nrOfColliders - removedIndex - 1 < 0)
		{
			return;
		}
		for (int i = removedIndex + 1; i < this.nrOfColliders; i++)
		{
			this.instanceIdToColliderIndex[this.physicsParents[i].instanceId] -= 1;
		}
		Array.Copy(this.colliders, removedIndex + 1, this.colliders, removedIndex, this.nrOfColliders - removedIndex - 1);
		Array.Copy(this.physicsParents, removedIndex + 1, this.physicsParents, removedIndex, this.nrOfColliders - removedIndex - 1);
		Array.Copy(this.physicsBodies, removedIndex + 1, this.physicsBodies, removedIndex, this.nrOfColliders - removedIndex - 1);
		this.nrOfColliders--;
		this.colliders[this.nrOfColliders] = default(T);
		this.physicsParents[this.nrOfColliders] = default(PhysicsParent);
		this.physicsBodies[this.nrOfColliders] = default(PhysicsBody);
	}

	/// <summary>
	/// The body must be written at the current count before AddCollider increments it, so all three
	/// arrays share one index.
	/// </summary>
	public void AddBody(PhysicsParent obj, T collider, PhysicsBody body)
	{
		this.physicsBodies[this.nrOfColliders] = body;
		this.AddCollider(obj, collider);
	}

	public void UpdateBody(PhysicsParent obj, T collider, PhysicsBody body)
	{
		int index = this.instanceIdToColliderIndex[obj.instanceId];
		this.colliders[index] = collider;
		this.physicsBodies[index] = body;
	}

	public bool ContainsParent(int instanceId)
	{
		return this.instanceIdToColliderIndex.ContainsKey(instanceId);
	}
}
