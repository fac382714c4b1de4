/*
 * Abstract base for components that run on a simulation tick with a fixed-point delta time.
 * Subclasses must implement Init and UpdateSim; LateUpdateSim and OnDestroyUpdatable do nothing
 * unless overridden.
 */
using BoplFixedMath;
using UnityEngine;

public abstract class MonoUpdatable : MonoBehaviour
{
    [SerializeField] int hierarchyNumber; // saved number for determining who updates before who
    public abstract void Init();
    public abstract void UpdateSim(Fix SimDeltaTime);

    public virtual bool IsEnabled()
    {
        return isActiveAndEnabled;
    }
    public virtual void LateUpdateSim(Fix SimDeltaTime)
    {
    }
    public virtual void OnDestroyUpdatable()
    {
    }

    public bool IsDestroyed { get; set; }

    public int HierarchyNumber
    {
        get => hierarchyNumber;
        set => hierarchyNumber = value;
    }
}
