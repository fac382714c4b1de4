/*
 * Three Unity colours kept together, serializable so the Inspector can edit them.
 */
using System;
using UnityEngine;

[Serializable]
public class TeamColor
{
	public Color fill;
	public Color border;
	public Color saturated;
}
