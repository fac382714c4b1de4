/*
 * Serializable pairing of a color index with a player material and a UI material.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerColor
{
	public int colorIndex;
	public Material playerMaterial;
	public Material uiMaterial;
}
