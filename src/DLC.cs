/*
 * Reports whether the running Steam client's app ID equals one fixed value.
 */
using UnityEngine;
using Steamworks;


public class DLC
{
	const uint aid = 843470u;

	public bool HasDLC()
	{
		return SteamClient.AppId == 1686940;
	}
}
