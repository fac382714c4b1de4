using UnityEngine;

/// <summary>
/// The lethal line between two spark nodes; the parent node places and stretches it. Its
/// Explosion hitbox credits kills to the node's owner.
/// </summary>
public class StretchableLightning : MonoBehaviour
{
	public void InitLightning(int ownerId)
	{
		GetComponent<Explosion>().PlayerOwnerId = ownerId;
	}
}
