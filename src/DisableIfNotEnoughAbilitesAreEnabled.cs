using UnityEngine;

public class DisableIfNotEnoughAbilitesAreEnabled : MonoBehaviour
{
	public int AbilityNumber;

	private void Start()
	{
		// Hides this slot when its number is not below the configured ability count.
		if (AbilityNumber >= Settings.Get().NumberOfAbilities)
		{
			base.gameObject.SetActive(value: false);
		}
	}
}
