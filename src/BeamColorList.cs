/*
 * Asset wrapping a beam color array, with an indexer and Length so callers can use it like the
 * array.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BeamColors", menuName = "Dynaslimes/BeamColors", order = 1)]
public class BeamColorList : ScriptableObject
{
	public DetPhysics.BeamColors[] beamColors;
	public DetPhysics.BeamColors this[int key]
	{
		get { return beamColors[key]; }
		set{ beamColors[key] = value; }
	}
	public int Length
	{
		get => beamColors.Length;
	}
}
