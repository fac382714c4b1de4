/*
 * Orders raycast hits by ascending near distance, breaking ties by ascending HierarchyNumber.
 */
using System.Collections.Generic;

public class RaycastComparer : IComparer<RaycastInformation>
{
	public int Compare(RaycastInformation x, RaycastInformation y)
	{
		if (!(x.nearDist == y.nearDist))
		{
			return BoplFixedMath.Fix.Sign(x.nearDist - y.nearDist);
		}
		return x.pp.hierarchyNumber - y.pp.hierarchyNumber;
	}
}
