/*
 * Tests whether a 2D fixed-point ray hits a circle, an axis-aligned box, an oriented box or a
 * rounded rectangle. Each test first moves the shape so the ray origin sits at zero, then works
 * with dir. Variants with ref or out parameters also report entry and exit distances. The
 * rounded-rectangle tests combine the four straight sides, offset by radius, with a circle at each
 * box corner, reusing RayCastCircle and RaycastCircleSub. Distances are multiples of dir, so they
 * are true lengths only when dir has unit length.
 */
using BoplFixedMath;
using UnityEngine;

public class Raycast
{
	/// <summary>
	/// Hits when the origin starts inside the circle, or when the center projects ahead of the
	/// origin (d &gt; 0) and the squared distance from the center to the ray's closest point is
	/// below r². Example: origin (0,0), dir (1,0), center (5,1), r 2: d = 5 and the offset
	/// (5,0)-(5,1) has squared length 1 &lt; 4, so the result is true. With center (-5,1), d = -5
	/// and the origin is outside, so the result is false.
	/// </summary>
	public static bool RayCastCircle(Vec2 origin, Vec2 dir, Circle c)
	{
		Fix Rsqrd = c.radius * c.radius;
		Vec2 originToCenter = c.center - origin;
		Fix d = Vec2.Dot(originToCenter, dir);
		return Rsqrd > Vec2.SqrMagnitude(originToCenter) || (d > 0 && Vec2.SqrMagnitude(dir * d - originToCenter) < Rsqrd);
	}

	/// <summary>
	/// d is the center's projection onto dir and d2 becomes the half-chord, so the crossings lie at
	/// d - d2 and d + d2. Example: origin (0,0), dir (1,0), center (5,0), r 2: d = 5, d2 = √4 = 2,
	/// so shortDist is 3 and longDist is 7. The ref outputs are written only when the method
	/// returns true.
	/// </summary>
	public static bool RayCastCircle(Vec2 origin, Vec2 dir, Circle c,ref Fix shortDist, ref Fix longDist)
	{
		Vec2 originToCenter = c.center - origin;
		Fix d = Vec2.Dot(originToCenter, dir);
		Fix Rsqrd = c.radius * c.radius;
		Fix d2 = Rsqrd - Vec2.SqrMagnitude(dir * d - originToCenter);

        // A negative value means the line through the ray misses the circle entirely, and it must
        // be caught before Fix.Sqrt.
        if (d2 < 0)
            return false;

        d2 = Fix.Sqrt(d2);

        // An origin inside the circle leaves only through the far crossing, so the near distance
        // is clamped to zero. This check comes before the d < 0 test because an inside origin hits
        // even when the center lies behind it.
        if (Rsqrd > Vec2.SqrMagnitude(originToCenter))//inside circle
		{
			shortDist = 0;
			longDist = d + d2;
            return true;
        }

        // The origin is outside and the center is behind it, so both crossings are behind and the
        // ray misses.
        if (d < 0)
            return false;

        shortDist = d - d2;
        longDist = d + d2;

        return true;
	}



	/// <summary>
	/// Moves the box so the origin is at zero, then takes the sign of each corner's cross product
	/// with dir, which tells which side of the line along dir that corner lies on. Corners on
	/// different sides, or one exactly on the line (sign 0), mean the line passes through the box.
	/// The test covers the whole line, including corners behind the origin.
	/// </summary>
	public static bool RayCastAABB(Vec2 origin,Vec2 dir, AABB b)
	{
		b.max -= origin;
		b.min -= origin;

		int d1 = Fix.Sign(Vec2.Cross(b.max, dir));
		int d2 = Fix.Sign(Vec2.Cross(b.min, dir));
		int d3 = Fix.Sign(Vec2.Cross(new Vec2(b.min.x, b.max.y), dir));
		int d4 = Fix.Sign(Vec2.Cross(new Vec2(b.max.x, b.min.y), dir));

		return d1 != d2 || d1 != d3 || d1 != d4;
	}

	/// <summary>
	/// Moves the box so the origin is at zero, then tests the four edges in turn and collects up to
	/// two forward hits as distNear and distFar. An edge counts as hit only if d &gt; 0 and the hit
	/// point lies strictly between the edge's end corners. Once two edges are hit, it stores the
	/// results and returns. A single hit means the origin is inside, which is handled at the end.
	/// On a miss, the ref outputs keep their incoming values.
	/// </summary>
	public static bool RayCastBox(Vec2 origin, Vec2 dir, Box b, ref Fix distNear, ref Fix distFar)
	{
		b.center -= origin;

		Vec2 cBl = b.center - b.right + b.up;
		Vec2 cBr = b.center + b.right + b.up;
		Vec2 cTr = b.center + b.right - b.up;
		Vec2 cTl = b.center - b.right - b.up;

		Tools.Debug_DrawLine(cBl + origin, cBr + origin, Color.cyan, 10f);
		Tools.Debug_DrawLine(cBr + origin, cTr + origin, Color.cyan, 10f);
		Tools.Debug_DrawLine(cTr + origin, cTl + origin, Color.cyan, 10f);
		Tools.Debug_DrawLine(cTl + origin, cBl + origin, Color.cyan, 10f);

		// n is box.right scaled by inverseExtents.x, and _n is its perpendicular from MulByNegI.
		// The edges joining corners that share +up or -up are measured across _n, and the other
		// two across n.
		Vec2 n = b.right * b.inverseExtents.x;
		Vec2 _n = Vec2.MulByNegI(n);


		// tn or t_n is zero when dir is parallel to the matching pair of edges. Those edges are
		// then skipped, which also avoids dividing by zero.
		Fix tn = Vec2.Cross(n, dir);
		Fix t_n = Vec2.Cross(_n, dir);

		bool output = false;

		if (tn != 0)
		{
			// _d is the distance along dir to the line through cBl and cBr. dsT is the hit point's
			// coordinate along n, checked against the edge's end coordinates S and T.
			Fix _d = -Vec2.Dot(cBr, _n) / tn;
			Fix dsT = Vec2.Dot(dir * _d, n);
			Fix S = Vec2.Dot(cBl, n);
			Fix T = Vec2.Dot(cBr, n);

			if (_d > 0 && dsT > S && dsT < T)
			{
				output = true;

				distNear = _d;
				distFar = _d;
			}
		}

		if (t_n != 0)
		{
			Fix d_ = Vec2.Dot(cBr, n) / t_n;
			Fix dsT = Vec2.Dot(dir * d_, _n);
			Fix S = Vec2.Dot(cBr, _n);
			Fix T = Vec2.Dot(cTr, _n);

			if (d_ > 0 && dsT > S && dsT < T)
			{
				// A second edge hit completes the pair: the larger distance becomes distFar, the
				// smaller becomes distNear, and the remaining edges need not be checked.
				if (output)
				{
					distFar = d_>distFar ? d_ : distFar;
					distNear = d_ < distNear? d_ : distNear;

					return true;
                }

				distNear = d_;
				distFar = d_;

				output = true;
			}
		}

		if (tn != 0)
		{
			Fix d_ = -Vec2.Dot(cTr, _n) / tn;
			Fix dsT = Vec2.Dot(dir * d_, -n);
			Fix S = Vec2.Dot(cTr, -n);
			Fix T = Vec2.Dot(cTl, -n);

			if (d_ > 0 && dsT > S && dsT < T)
			{
				if (output)
				{
					distFar = d_ > distFar ? d_ : distFar;
					distNear = d_ < distNear ? d_ : distNear;

					return true;
				}

				distNear = d_;
				distFar = d_;

				output = true;
			}
		}

		if (t_n != 0)
		{
			Fix d_ = Vec2.Dot(cBl, n) / t_n;
			Fix dsT = Vec2.Dot(dir * d_, -_n);
			Fix S = Vec2.Dot(cTl, -_n);
			Fix T = Vec2.Dot(cBl, -_n);

			if (d_ > 0 && dsT > S && dsT < T)
			{
				if (output)
				{
					distFar = d_ > distFar ? d_ : distFar;
					distNear = d_ < distNear ? d_ : distNear;

					return true;
				}

				distNear = d_;
				distFar = d_;

				output = true;
			}
		}

		// Exactly one edge was hit ahead, which happens when the origin is inside the box.
		// distNear is therefore zero, and distFar keeps that edge's distance.
		if(output)
		{
			distNear = 0;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Runs the same edge tests as the distance variant but returns on the first forward edge hit.
	/// An origin inside the box still reaches one edge ahead, so it returns true.
	/// </summary>
	public static bool RayCastBox(Vec2 origin, Vec2 dir, Box b)
	{
		b.center -= origin;

		Vec2 cBl = b.center - b.right + b.up;
		Vec2 cBr = b.center + b.right + b.up;
		Vec2 cTr = b.center + b.right - b.up;
		Vec2 cTl = b.center - b.right - b.up;
		Vec2 n = b.right * b.inverseExtents.x;
		Vec2 _n = Vec2.MulByNegI(n);


		Fix tn = Vec2.Cross(n, dir);
		Fix t_n = Vec2.Cross(_n, dir);

		if (tn != 0)
		{
			Fix _d = -Vec2.Dot(cBr, _n) / tn;
			Fix dsT = Vec2.Dot(dir * _d, n);
			Fix S = Vec2.Dot(cBl, n);
			Fix T = Vec2.Dot(cBr, n);

			if (_d > 0 && dsT > S && dsT < T)
			{
				return true;
			}
		}

		if (t_n != 0)
		{
			Fix d_ = Vec2.Dot(cBr, n) / t_n;
			Fix dsT = Vec2.Dot(dir * d_, _n);
			Fix S = Vec2.Dot(cBr, _n);
			Fix T = Vec2.Dot(cTr, _n);

			if (d_ > 0 && dsT > S && dsT < T)
			{
				return true;
			}
		}

		if (tn != 0)
		{
			Fix d_ = -Vec2.Dot(cTr, _n) / tn;
			Fix dsT = Vec2.Dot(dir * d_, -n);
			Fix S = Vec2.Dot(cTr, -n);
			Fix T = Vec2.Dot(cTl, -n);

			if (d_ > 0 && dsT > S && dsT < T)
			{
				return true;
			}
		}

		if (t_n != 0)
		{
			Fix d_ = Vec2.Dot(cBl, n) / t_n;
			Fix dsT = Vec2.Dot(dir * d_, -_n);
			Fix S = Vec2.Dot(cTl, -_n);
			Fix T = Vec2.Dot(cBl, -_n);

			if (d_ > 0 && dsT > S && dsT < T)
			{
				return true;
			}
		}

		return false;
	}


    /// <summary>
    /// Tests the four straight sides, each a box edge moved by radius along its perpendicular axis,
    /// and returns on the first hit. If none hits, it tests a circle of that radius at each box
    /// corner, which also catches an origin inside a corner circle.
    /// </summary>
    public static bool RayCastRoundedRect(Vec2 origin, Vec2 dir, RoundedRect r)
    {
		Vec2 n = r.box.right * r.box.inverseExtents.x;
		Vec2 _n = Vec2.MulByNegI(n);

        r.box.center -= origin;

        Fix tn = Vec2.Cross(n, dir);
        Fix t_n = Vec2.Cross(_n, dir);

		if (tn != 0)
		{
			// The side's end points span only the box edge's length, so the rounded corner regions
			// are left to the circle tests below.
			Vec2 cLeft = r.box.center - r.box.right + r.box.up - _n * r.radius;
			Vec2 cRight = r.box.center + r.box.right + r.box.up - _n * r.radius;

			Debug.DrawLine((Vector3)cLeft, (Vector3)cRight, Color.cyan);

			Fix d = -Vec2.Dot(cRight, _n) / tn;
			Fix ds = Vec2.Dot(dir * d, n);
			Fix S = Vec2.Dot(cLeft, n);
			Fix T = Vec2.Dot(cRight, n);

			if (d > 0 && ds > S && ds < T)
			{
				return true;
			}
		}

        if (t_n != 0)
        {
            Vec2 cBr = r.box.center + r.box.right + r.box.up + n * r.radius;
            Vec2 cTr = r.box.center + r.box.right - r.box.up + n * r.radius;

			Debug.DrawLine((Vector3)cBr, (Vector3)cTr, Color.cyan);

			Fix d = Vec2.Dot(cBr, n) / t_n;
            Fix ds = Vec2.Dot(dir * d, _n);
            Fix S = Vec2.Dot(cBr, _n);
            Fix T = Vec2.Dot(cTr, _n);

            if (d > 0 && ds > S && ds < T)
            {
				return true;
            }
        }

        if (tn != 0)
        {
            Vec2 cTr = r.box.center + r.box.right - r.box.up + _n * r.radius;
            Vec2 cTl = r.box.center - r.box.right - r.box.up + _n * r.radius;

			Debug.DrawLine((Vector3)cTr, (Vector3)cTl, Color.cyan);

			Fix d = -Vec2.Dot(cTr, _n) / tn;
            Fix ds = Vec2.Dot(dir * d, -n);
            Fix S = Vec2.Dot(cTr, -n);
            Fix T = Vec2.Dot(cTl, -n);

            if (d > 0 && ds > S && ds < T)
            {
				return true;
            }
        }

        if (t_n != 0)
        {
            Vec2 cTl = r.box.center - r.box.right - r.box.up - n * r.radius;
            Vec2 cBl = r.box.center - r.box.right + r.box.up - n * r.radius;

			Debug.DrawLine((Vector3)cTl, (Vector3)cBl, Color.cyan);

			Fix d = Vec2.Dot(cBl, n) / t_n;
            Fix ds = Vec2.Dot(dir * d, -_n);
            Fix S = Vec2.Dot(cTl, -_n);
            Fix T = Vec2.Dot(cBl, -_n);

            if (d > 0 && ds > S && ds < T)
            {
				return true;
            }
        }

        // The radius is squared once and shared by the four corner tests, whose centers are
        // already relative to the origin.
        Fix sqrdRadius = r.radius * r.radius;

        if(RaycastCircleSub(r.box.center + r.box.right + r.box.up, dir, sqrdRadius))
            return true;

        if (RaycastCircleSub(r.box.center + r.box.right - r.box.up, dir, sqrdRadius))
            return true;

        if (RaycastCircleSub(r.box.center - r.box.right + r.box.up, dir, sqrdRadius))
            return true;

        if (RaycastCircleSub(r.box.center - r.box.right - r.box.up, dir, sqrdRadius))
            return true;

        return false;
    }

    /// <summary>
    /// Runs the first RayCastCircle's test with the ray origin at zero and the radius already
    /// squared.
    /// </summary>
    private static bool RaycastCircleSub(Vec2 localCenter, Vec2 dir, Fix radSqrd)
    {
        Fix d = Vec2.Dot(localCenter, dir);
        return radSqrd > Vec2.SqrMagnitude(localCenter) || (d > 0 && Vec2.SqrMagnitude(dir * d - localCenter) < radSqrd);
    }

    /// <summary>
    /// Works as above but also outputs the squared distance from the center to the closest point on
    /// the line, and sets it even when the test fails.
    /// </summary>
    private static bool RaycastCircleSub(Vec2 localCenter, Vec2 dir, Fix radSqrd, out Fix SqrdDistance)
    {
        Fix d = Vec2.Dot(localCenter, dir);

        SqrdDistance = Vec2.SqrMagnitude(dir * d - localCenter);

        return radSqrd > Vec2.SqrMagnitude(localCenter) || (d > 0 && SqrdDistance < radSqrd);
    }

	/// <summary>
	/// Edge tests mirror RayCastBox's distance variant with sides pushed out by radius, and two
	/// edge hits return at once with the nearer and farther distances. Otherwise, each corner
	/// circle's entry and exit distances are merged by min and max, and an origin inside the shape
	/// forces distNear to zero. On a miss, distNear stays Fix.MaxValue and distFar stays
	/// Fix.minValue.
	/// </summary>
	public static bool RayCastRoundedRect(Vec2 origin, Vec2 dir, RoundedRect r, out Fix distNear, out Fix distFar)
    {
		// Starting at the extremes lets the first Fix.Min or Fix.Max against a real hit take that
		// hit's distance.
		distNear = Fix.MaxValue;
		distFar = Fix.minValue;

	    Vec2 n = r.box.right * r.box.inverseExtents.x;
        Vec2 _n = Vec2.MulByNegI(n);

        r.box.center -= origin;

        Fix tn = Vec2.Cross(n, dir);
        Fix t_n = Vec2.Cross(_n, dir);

		bool output = false;

	    if (tn != 0)
	    {
			Vec2 cLeft = r.box.center - r.box.right + r.box.up - _n * r.radius;
			Vec2 cRight = r.box.center + r.box.right + r.box.up - _n * r.radius;

		    Fix d = -Vec2.Dot(cRight, _n) / tn;
		    Fix ds = Vec2.Dot(dir * d, n);
		    Fix S = Vec2.Dot(cLeft, n);
		    Fix T = Vec2.Dot(cRight, n);

		    if (d > 0 && ds > S && ds < T)
		    {
				distNear = d;
				distFar = d;

				output = true;
		    }
	    }

        if (t_n != 0)
        {
			Vec2 cBr = r.box.center + r.box.right + r.box.up + n * r.radius;
			Vec2 cTr = r.box.center + r.box.right - r.box.up + n * r.radius;

			Fix d = Vec2.Dot(cBr, n) / t_n;
	        Fix ds = Vec2.Dot(dir * d, _n);
	        Fix S = Vec2.Dot(cBr, _n);
	        Fix T = Vec2.Dot(cTr, _n);

	        if (d > 0 && ds > S && ds < T)
	        {
		        if (output)
		        {
			        distFar = d > distFar ? d : distFar;
			        distNear = d < distNear ? d : distNear;

			        return true;
                }

		        distNear = d;
		        distFar = d;

		        output = true;
	        }
        }

        if (tn != 0)
        {
			Vec2 cTr = r.box.center + r.box.right - r.box.up + _n * r.radius;
			Vec2 cTl = r.box.center - r.box.right - r.box.up + _n * r.radius;

			Fix d = -Vec2.Dot(cTr, _n) / tn;
	        Fix ds = Vec2.Dot(dir * d, -n);
	        Fix S = Vec2.Dot(cTr, -n);
	        Fix T = Vec2.Dot(cTl, -n);

	        if (d > 0 && ds > S && ds < T)
	        {
		        if (output)
		        {
			        distFar = d > distFar ? d : distFar;
			        distNear = d < distNear ? d : distNear;

			        return true;
		        }

		        distNear = d;
		        distFar = d;

		        output = true;
	        }
        }

        if (t_n != 0)
        {
			Vec2 cTl = r.box.center - r.box.right - r.box.up - n * r.radius;
			Vec2 cBl = r.box.center - r.box.right + r.box.up - n * r.radius;

			Fix d = Vec2.Dot(cBl, n) / t_n;
	        Fix ds = Vec2.Dot(dir * d, -_n);
	        Fix S = Vec2.Dot(cTl, -_n);
	        Fix T = Vec2.Dot(cBl, -_n);

	        if (d > 0 && ds > S && ds < T)
	        {
		        if (output)
		        {
			        distFar = d > distFar ? d : distFar;
			        distNear = d < distNear ? d : distNear;

			        return true;
		        }

		        distNear = d;
		        distFar = d;

		        output = true;
	        }
        }

        Vec2 cornerBl = r.box.center - r.box.right + r.box.up;
        Vec2 cornerBr = r.box.center + r.box.right + r.box.up;
        Vec2 cornerTl = r.box.center - r.box.right - r.box.up;
        Vec2 cornerTr = r.box.center + r.box.right - r.box.up;

        bool circleHit = false;

        // near and far are shared across the four corner calls. They are read only after
        // RayCastCircle returns true, and every true return writes both, so stale values never
        // reach the results.
        Fix near = Fix.Zero;
        Fix far = Fix.Zero;
        
        Circle c = new Circle();
        c.radius = r.radius;

        c.center = cornerBl;
        // The corner is already relative to the origin, so the ray starts at Vec2.zero. Example:
        // radius 1, corner (4,0), dir (1,0) gives near 3 and far 5, which are merged into the
        // running range.
        if (RayCastCircle(Vec2.zero,dir,c,ref near,ref far))
        {
            distFar = Fix.Max(distFar,far);
            distNear = Fix.Min(distNear, near);

            circleHit = true;
        }

        c.center = cornerBr;
        if (RayCastCircle(Vec2.zero,dir, c, ref near, ref far))
        {
            distFar = Fix.Max(distFar,far);
            distNear = Fix.Min(distNear, near);

            circleHit = true;
        }

        c.center = cornerTl;
        if (RayCastCircle(Vec2.zero, dir, c, ref near, ref far))
        {
            distFar = Fix.Max(distFar,far);
            distNear = Fix.Min(distNear, near);

            circleHit = true;
        }

        c.center = cornerTr;
        if (RayCastCircle(Vec2.zero, dir, c, ref near, ref far))
        {
            distFar = Fix.Max(distFar,far);
            distNear = Fix.Min(distNear, near);

            circleHit = true;
        }

		// The box center was shifted by origin, so testing Vec2.zero asks whether the ray starts
		// inside the shape.
		if (r.OverlapPoint(Vec2.zero))
		{
			distNear = 0;
			return true;
        }

        if (circleHit | output)
            return true;

		return false;
	}
}
