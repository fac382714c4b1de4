/*
 * At Start, spawns one water ring whose x is the prefab's x plus this object's x, keeping the
 * prefab's y and z.
 */
using UnityEngine;

public class SpawnWaterRing : MonoBehaviour
{
	public GameObject WaterRingPrefab;

	private void Start()
	{
		Object.Instantiate(WaterRingPrefab).transform.position = new Vector3(WaterRingPrefab.transform.position.x + base.transform.position.x, WaterRingPrefab.transform.position.y, WaterRingPrefab.transform.position.z);
	}
}
