/*
 * Gathers this object's active children tagged "SlimeTrailBlob" and gives each one the player's
 * material. Every frame it shows them only while the player is grounded and the slime has spawned,
 * and hides them otherwise. The components are fetched in Awake so that Start and Update can use
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlimeTrailHandler : MonoBehaviour
{
	private List<GameObject> slimeTrailBlobs;

	private IPlayerIdHolder playerIdHolder;

	private PlayerPhysics playerPhysics;

	private SlimeController slimeController;

	private void Awake()
	{
		playerIdHolder = GetComponent<IPlayerIdHolder>();
		playerPhysics = GetComponent<PlayerPhysics>();
		slimeController = GetComponent<SlimeController>();
	}

	private void Start()
	{
		slimeTrailBlobs = new List<GameObject>();
		Transform[] componentsInChildren = GetComponentsInChildren<Transform>();
		foreach (Transform transform in componentsInChildren)
		{
			if (transform.gameObject.CompareTag("SlimeTrailBlob"))
			{
				slimeTrailBlobs.Add(transform.gameObject);
				transform.gameObject.GetComponent<SpriteRenderer>().material = playerIdHolder.GetPlayerMaterial();
			}
		}
		// Running Update at the end of Start sets the blobs' visibility at once instead of waiting
		// for the first frame.
		Update();
	}

	private void Update()
	{
		if (playerPhysics.IsGrounded() && slimeController.HasSpawned)
		{
			foreach (GameObject slimeTrailBlob in slimeTrailBlobs)
			{
				slimeTrailBlob.SetActive(true);
			}
			return;
		}
		foreach (GameObject slimeTrailBlob2 in slimeTrailBlobs)
		{
			slimeTrailBlob2.SetActive(false);
		}
	}
}
