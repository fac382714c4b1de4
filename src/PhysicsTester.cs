/*
 * Draws Unity editor gizmos that show and compare 2D collision tests between two oriented rounded
 * rectangles built from inspector fields, and times those tests in a play-mode loop. OnDrawGizmos
 * builds both shapes from the pos, rotation, extents and radius fields and draws their Minkowski
 * difference. It then runs either PhysTools.CollisionTest or minkowski_rbox_rbox_looped, depending
 * on showA, and colours the outlines by the result. The rounded-rectangle routines share one
 * scheme: the octagon of corner differences is pushed out by the summed radius, the origin is
 * tested against every edge, and the shallowest edge gives the penetration, normal and contact
 * point in a CollisionManifold, with minkowskiFindCircleStuff handling the rounded corners. The
 * looped variant keeps its per-edge data in static arrays filled by checkMinkowskiPoint, so those
 * calls must run in a fixed order. Update and LateUpdate run the benchmark loops once each time
 * hasRunTest is cleared.
 */
using UnityEngine;
using BoplFixedMath;
using System.Collections.Generic;

public class PhysicsTester : MonoBehaviour {

	public LayerMask mask;
	/// <summary>
	/// pos1 and pos2 are the centres of the first and second box in OnDrawGizmos; pos2 is also the
	/// ray origin and overlap probe point in OnDrawGizmos_old.
	/// </summary>
	public Vec2 pos1;
	public Vec2 pos2;
	/// <summary>
	/// Half extents of the first box along its own right and up axes; neither component may be
	/// zero, because their reciprocals are stored as inverseExtents.
	/// </summary>
	public Vec2 extents1;
	/// <summary>
	/// Corner radius of the first rounded rectangle, and radius2 that of the second;
	/// drawMinkowskiDifference reads their sum straight from these fields.
	/// </summary>
	public Fix radius = (Fix) 1;
	public Fix radius2;

	/// <summary>
	/// Each angle is fed to new Vec2(...) to get a box's right direction, and its MulByI gives the
	/// up direction; OnDrawGizmos_old also scales rotation by 0.01 for its ray angle.
	/// </summary>
	public Fix rotation;
	public Fix rotation2;
	/// <summary>
	/// Palette cycled by drawSimplex through colorForSimplex, so successive simplices in one GJK
	/// run get different colours; with seven entries, the eighth simplex reuses the first colour.
	/// </summary>
	Color[] colors = {
		Color.red,
		Color.blue,
		Color.magenta,
		Color.cyan,
		Color.gray,
		(Color.red + Color.yellow) * 0.5f,
		(Color.blue + Color.yellow) * 0.5f
	};
	/// <summary>
	/// Up to three Minkowski-difference points for the GJK routines; a is the newest, and count
	/// says how many are valid. When a triangle test keeps one edge, the points shift down so the
	/// kept pair always sits in c and b.
	/// </summary>
	public struct Simplex
	{
		public Vec2 c;
		public Vec2 b;
		public Vec2 a;
		public int count;
	}


	/// <summary>
	/// Half extents of the second box; like extents1, neither component may be zero.
	/// </summary>
	public Vec2 extents2;
	/// <summary>
	/// Normalized and written back on every gizmo pass and test setup; only OnDrawGizmos_old reads
	/// it for drawing, to orient its second box.
	/// </summary>
	public Vec2 upVector2;
	/// <summary>
	/// Chooses the test OnDrawGizmos runs: true for PhysTools.CollisionTest, false for
	/// minkowski_rbox_rbox_looped.
	/// </summary>
	public bool showA = false;
	/// <summary>
	/// Rebuilds both rounded rectangles from the inspector fields on each gizmo pass, runs one
	/// collision test and draws the shapes, the Minkowski difference and the contact. Nothing is
	/// drawn while DetPhysics.Get() returns null.
	/// </summary>
	void OnDrawGizmos()
	{
		if (DetPhysics.Get()==null)
			return;

		// The normalized vector is stored back into the serialized field, so the inspector value
		// itself changes.
		upVector2 = Vec2.NormalizedSafe(upVector2);


		// right is the rotation direction scaled by extents1.x, and up is its MulByI scaled by
		// extents1.y, so each axis carries its half length; inverseExtents lets later code divide
		// that half length back out.
		Box b1 = new Box() {
			center = pos1,
			layer = 1,
			right = new Vec2(rotation) * extents1.x,
			up =  Vec2.MulByI(new Vec2(rotation)) * extents1.y,
			inverseExtents = new Vec2(Fix.One/extents1.x, Fix.One/extents1.y)
		};
		
		Box b2 = new Box() {
			center = pos2,
			layer = 1,
			right = new Vec2(rotation2) * extents2.x,
			up =  Vec2.MulByI(new Vec2(rotation2)) * extents2.y,
			inverseExtents = new Vec2(Fix.One/extents2.x, Fix.One/extents2.y)
		};
		RoundedRect rb1 = new RoundedRect() { box = b1, radius = radius};
		RoundedRect rb2 = new RoundedRect() { box = b2, radius = radius2};

		Gizmos.color = Color.black;


		// Uses the RoundedRect overload, which draws the octagon of corner differences together
		// with its radius-expanded outline.
		drawMinkowskiDifference(rb1, rb2);
		Vec2 nearPoint = Vec2.zero;
		Vec2 penNormal = Vec2.up;
		// Placeholders only; each branch below overwrites all three from the manifold.
		Fix penDepth = Fix.MaxValue;
		// Passed by ref to both tests; when a test returns false, the manifold may still hold
		// values that test wrote before rejecting.
		CollisionManifold manifold = new CollisionManifold();
		bool mink;
		if(showA)
		{
			mink = PhysTools.CollisionTest(rb1,rb2,ref manifold);
			nearPoint = manifold.contactPoint;
			penNormal = manifold.normal;
			penDepth = manifold.penetration;
		}
		else
		{
			mink = minkowski_rbox_rbox_looped(ref rb1,ref rb2,ref manifold);
			nearPoint = manifold.contactPoint;
			penNormal = manifold.normal;
			penDepth = manifold.penetration;
		}

		
		
		// Red and blue rays run from the contact point in opposite directions, each as long as the
		// penetration; they are drawn whether or not a collision was found.
		Debug.DrawRay(manifold.contactPoint, -(manifold.normal*manifold.penetration),Color.red);
		Debug.DrawRay(manifold.contactPoint, manifold.normal*manifold.penetration,Color.blue);
		

		{
			// Each outline below is the box itself, four corner circles of its radius, and each
			// edge pushed outward by that radius, which together trace the rounded rectangle.
			Fix nextRadius = rb1.radius;



			// Green (yellow for the second shape) marks a hit; white and grey mark no contact.
			Gizmos.color = mink? Color.green : Color.white;
			{
				// Corners are named by sign: v001 is +right +up, v011 +right −up, v111 −right +up,
				// v101 −right −up.
				Vector3 v001 = b1.center + b1.right + b1.up;
				Vector3 v011 = b1.center + b1.right - b1.up;
				Vector3 v111 = b1.center - b1.right + b1.up;
				Vector3 v101 = b1.center - b1.right - b1.up;
				
				Gizmos.DrawLine (v001, v111);
				Gizmos.DrawLine (v111, v101);
				Gizmos.DrawLine (v101, v011);
				Gizmos.DrawLine (v011, v001);
				
				Gizmos.DrawWireSphere(v001, (float) nextRadius);
				Gizmos.DrawWireSphere(v111, (float) nextRadius);
				Gizmos.DrawWireSphere(v101, (float) nextRadius);
				Gizmos.DrawWireSphere(v011, (float) nextRadius);

				// up times inverseExtents.y divides out the half length, so times nextRadius this
				// shifts the top edge out by the radius. With extents1.y = 2, radius 0.5 and a
				// unit rotation vector, up has length 2, and 2 × 0.5 × 0.5 gives a 0.5 offset.
				Vector3 offset1 = (Vector3) (b1.up * nextRadius * b1.inverseExtents.y);
				Gizmos.DrawLine (v001+offset1, v111+offset1);
				
				offset1 = (Vector3) (-b1.right * nextRadius * b1.inverseExtents.x);
				Gizmos.DrawLine (v111+offset1, v101+offset1);
				
				offset1 = (Vector3) (-b1.up * nextRadius * b1.inverseExtents.y);
				Gizmos.DrawLine (v101+offset1, v011+offset1);
				
				offset1 = (Vector3) (b1.right * nextRadius * b1.inverseExtents.x);
				Gizmos.DrawLine (v011+offset1, v001+offset1);

				
				nextRadius =rb2.radius;

				// The second box is drawn the same way with rb2.radius.
				Gizmos.color = mink ? Color.yellow: Color.grey;
				{
					Vector3 v002 = b2.center + b2.right + b2.up;
					Vector3 v012 = b2.center + b2.right - b2.up;
					Vector3 v112 = b2.center - b2.right + b2.up;
					Vector3 v102 = b2.center - b2.right - b2.up;
					
					Gizmos.DrawLine(v002, v112);
					Gizmos.DrawLine(v112, v102);
					Gizmos.DrawLine(v102, v012);
					Gizmos.DrawLine(v012, v002);

					Gizmos.DrawWireSphere(v002, (float) nextRadius);
					Gizmos.DrawWireSphere(v112, (float) nextRadius);
					Gizmos.DrawWireSphere(v102, (float) nextRadius);
					Gizmos.DrawWireSphere(v012, (float) nextRadius);

					Vector3 offset2 = (Vector3) (b2.up *  nextRadius * b2.inverseExtents.y);
					Gizmos.DrawLine(v002+offset2, v112+offset2);
					
					offset2 = (Vector3) (-b2.right * nextRadius * b2.inverseExtents.x);
					Gizmos.DrawLine(v112+offset2, v102+offset2);
					
					offset2 = (Vector3) (-b2.up*nextRadius * b2.inverseExtents.y);
					Gizmos.DrawLine(v102+offset2, v012+offset2);
					
					offset2 = (Vector3) (b2.right * nextRadius * b2.inverseExtents.x);
					Gizmos.DrawLine(v012+offset2, v002+offset2);

					// The contact marker and the depth segment appear only when the test reported
					// a hit.
					Gizmos.color = 0.5f * (Color.yellow+Color.red);
					if (mink) {
					Gizmos.DrawWireSphere((Vector3) nearPoint, 0.05f);
					// The segment runs from the contact point against the normal for the
					// penetration depth, matching the red ray drawn earlier.
					Gizmos.DrawLine(nearPoint, nearPoint - penNormal * penDepth);
					}
				}
			}
			
		}
	}
	/// <summary>
	/// Index into colors for the next simplex; each GJK routine resets it to 0 so every run starts
	/// from the first colour.
	/// </summary>
	int colorForSimplex = 0;
	
	/// <summary>
	/// Starts a GJK distance query between two boxes. Support points of the Minkowski difference
	/// along the centre offset and its negation form the first segment, and that segment's closest
	/// point to the origin sets the search direction. It returns true with distance 0 when that
	/// point is the origin, or with its length when a new support point gets less than 0.001
	/// farther along the direction than simplex.c. Every path through the loop body returns, so at
	/// most one support point is added; otherwise it returns false with distance at Fix.MaxValue.
	/// </summary>
	bool GJK_box2box_distance(Box b1, Box b2,out Fix distance)
	{
		Gizmos.color = Color.yellow;
		distance = Fix.MaxValue;
		colorForSimplex = 0;
		Simplex simplex = new Simplex();
		Vec2 dir = b1.center-b2.center;
		// The support of the difference b1 − b2 along d is b1's support along d minus b2's support
		// along −d.
		simplex.c = PhysTools.SupportFun_box(b1, (dir)) - PhysTools.SupportFun_box(b2, -(dir));
		simplex.b = PhysTools.SupportFun_box(b1, -(dir)) - PhysTools.SupportFun_box(b2, (dir));
		Gizmos.DrawWireSphere(simplex.c, 0.2f);
		Gizmos.DrawWireSphere(simplex.b, 0.2f);
		simplex.count = 2;


		// dir holds the point of segment c–b nearest the origin; it is negated at the top of the
		// loop so the search heads from that point toward the origin.
		dir = PhysTools.ClosestPointOnLineToOrigin(simplex.c,simplex.b,Fix.One);
		Gizmos.color = Color.cyan;
		Gizmos.DrawRay(0.5f * Vector3.zero,-dir);
		Gizmos.color = Color.green;

		int iters = 0;
		while(iters<1000)
		{

			dir = -dir;
			// A zero direction means the origin lies on the segment, so the boxes touch or
			// overlap.
			if(dir==Vec2.zero)
			{
				distance = Fix.Zero;
				return true;
			}

			simplex.a = PhysTools.SupportFun_box(b1, (dir)) - PhysTools.SupportFun_box(b2, -(dir));
			
			
			Gizmos.DrawWireSphere(simplex.a, 0.2f);
			
			Fix origDist = Vec2.Dot(simplex.a,dir);
			Fix newDist = Vec2.Dot(simplex.c,dir);
			Fix gjk_epsilon = (Fix) 0.001;
			// If the new support point does not get at least 0.001 farther along dir than c, the
			// segment is taken as closest, and the length of dir becomes the separation; Sqrt is
			// skipped when the squared length is already zero.
			if(origDist-newDist< gjk_epsilon)
			{
				distance = Vec2.SqrMagnitude(dir);
				if(distance!=Fix.Zero)
				distance = Fix.Sqrt(distance);
				return true;
			}
			drawSimplex(simplex);



			Vec2 hmm = PhysTools.ClosestPointOnLineToOrigin(simplex.c,simplex.a,Fix.One);
			hmm = PhysTools.ClosestPointOnLineToOrigin(simplex.a,simplex.b,Fix.One);




			return false;
		}
		return false;
	}
	
	
	/// <summary>
	/// Computes penetration depth, normal and contact point for two boxes from the octagon that is
	/// their Minkowski difference, without checking overlap; the GJK routine calls it once the
	/// origin is known to be inside. The octagon's edges alternate between b1's faces, each paired
	/// with the b2 corner found by SupportFun_box along that face's axis, and b2's faces between
	/// them. Each edge line's distance from the origin is taken along its normal, and the smallest
	/// one picks the depth, the normal and the box whose support point becomes nearPoint.
	/// </summary>
	void gjk_helper(Box b1, Box b2, ref Vec2 nearPoint, ref Fix penDepth, ref Vec2 penNormal)
	{
			Vec2 v001 = b1.center + b1.right + b1.up;
			Vec2 v011 = b1.center + b1.right - b1.up;
			Vec2 v111 = b1.center - b1.right + b1.up;
			Vec2 v101 = b1.center - b1.right - b1.up;
			
			// b2's corners furthest along each of b1's four axis directions; each pairs with the
			// b1 face whose outward side points the opposite way.
			Vec2 v002 = PhysTools.SupportFun_box(b2, b1.up);
			Vec2 v102 = PhysTools.SupportFun_box(b2, -b1.up);
			Vec2 v012 = PhysTools.SupportFun_box(b2, b1.right);
			Vec2 v112 = PhysTools.SupportFun_box(b2, -b1.right);
			
			// Octagon vertices in order: from an even vertex to the next, the pair shares a b2
			// point and runs along a b1 face; from an odd vertex to the next, the pair shares a b1
			// corner and runs along a b2 face.
			Vec2 v0 = v011 - v002;
			Vec2 v1 = v101 - v002;
			Vec2 v2 = v101 - v012;
			Vec2 v3 = v111 - v012;
			
			Vec2 v4 = v111 - v102;
			Vec2 v5 = v001 - v102;
			Vec2 v6 = v001 - v112;
			Vec2 v7 = v011 - v112;

			Gizmos.DrawLine(v0, v1);
			Gizmos.DrawLine(v1, v2);
			Gizmos.DrawLine(v2, v3);
			Gizmos.DrawLine(v3, v4);
			Gizmos.DrawLine(v4, v5);
			Gizmos.DrawLine(v5, v6);
			Gizmos.DrawLine(v6, v7);
			Gizmos.DrawLine(v7, v0);
			
			

			Fix dummy = (Fix) 0.5;

			// Half of each inverse extent: a b1 face edge is two half extents long, so MulByI of
			// that edge times this factor divides its length out. For example, extents.x = 3 gives
			// an edge of length 6 and a factor of 1/6.
			Fix halfX1 = dummy * b1.inverseExtents.x;
			Fix halfY1 = dummy * b1.inverseExtents.y;
			Fix halfX2 = dummy * b2.inverseExtents.x;
			Fix halfY2 = dummy * b2.inverseExtents.y;

			Vec2 minNx1 = Vec2.MulByI(v1 - v0) * halfX1;
			Vec2 minNz1 = Vec2.MulByI(v3 - v2) * halfY1;
			Vec2 minNx2 = Vec2.MulByI(v5 - v4) * halfX1;
			Vec2 minNz2 = Vec2.MulByI(v7 - v6) * halfY1;

			
			Vec2 Nx12 = Vec2.MulByI(v2 - v1);
			Vec2 Nz12 = Vec2.MulByI(v4 - v3);
			Vec2 Nx22 = Vec2.MulByI(v6 - v5);
			Vec2 Nz22 = Vec2.MulByI(v0 - v7);
			
			// b2's edges run along b2's right or up axis depending on how b2 is turned against b1;
			// comparing the signs of the dot and cross of the two up axes picks which half extent
			// scales each b2 edge normal.
			if(  (Vec2.Dot(b1.up,b2.up) < 0) == (Vec2.Cross(b1.up,b2.up)<0) ) {
				Nx12 *= halfY2;
				Nz12 *= halfX2;
				Nx22 *= halfY2;
				Nz22 *= halfX2;
			}
			else
			{
				Nx12 *= halfX2;
				Nz12 *= halfY2;
				Nx22 *= halfX2;
				Nz22 *= halfY2;
			}



			// Each value is an edge's start vertex dotted with that edge's scaled normal, which is
			// the edge line's distance from the origin along the normal.
			Fix penX1 = Vec2.Dot(v0,minNx1);
			Fix penZ1 = Vec2.Dot(v1,Nx12);
			
			Fix penX2 = Vec2.Dot(v2,minNz1);
			Fix penZ2 = Vec2.Dot(v3,Nz12);
			
			Fix penMinX1 = Vec2.Dot(v4, minNx2);
			Fix penMinZ1 = Vec2.Dot(v5, Nx22);
			
			Fix penMinX2 = Vec2.Dot(v6,minNz2);
			Fix penMinZ2 = Vec2.Dot(v7, Nz22);



			// Linear scan for the smallest distance; only strictly smaller values replace minPen,
			// so ties keep the earlier edge.
			Fix minPen = penX1;
			int type = 0;
			
			if (penX1 < minPen) {
				minPen = penX1;
				type = 0;
			}
			if (penZ1 < minPen) {
				minPen = penZ1;
				type = 1;
			}
			if (penX2 < minPen) {
				minPen = penX2;
				type = 2;
			}
			if(penZ2<minPen)
			{
				minPen = penZ2;
				type = 3;
			}
			if(penMinX1<minPen)
			{
				minPen= penMinX1;
				type = 4;
			}
			if(penMinZ1 < minPen)
			{
				minPen = penMinZ1;
				type = 5;
			}
			if(penMinX2 < minPen )
			{
				minPen = penMinX2;
				type = 6;
			}
			if(penMinZ2 < minPen )
			{
				minPen = penMinZ2;
				type = 7;
			}	


			penDepth = minPen;
			
			// For a b1 face (even type), the normal is negated and nearPoint is b2's support along
			// it; for a b2 face (odd type), the normal is kept and nearPoint is b1's support along
			// it.
			switch(type)
			{
			case 0:
				penNormal = -minNx1;
				nearPoint = PhysTools.SupportFun_box(b2, penNormal);
				return;
			case 1:
				penNormal = Nx12;
				nearPoint = PhysTools.SupportFun_box(b1, penNormal);
				return;
			case 2:
				penNormal = -minNz1;
				nearPoint = PhysTools.SupportFun_box(b2, penNormal);
				return;
			case 3:
				penNormal = Nz12;
				nearPoint = PhysTools.SupportFun_box(b1, penNormal);
				return;
			case 4:
				penNormal = -minNx2;
				nearPoint = PhysTools.SupportFun_box(b2, penNormal);
				return;
			case 5:
				penNormal = Nx22;
				nearPoint = PhysTools.SupportFun_box(b1, penNormal);
				return;
			case 6:
				penNormal = -minNz2;
				nearPoint = PhysTools.SupportFun_box(b2, penNormal);
				return;
			case 7:
				penNormal = Nz22;
				nearPoint = PhysTools.SupportFun_box(b1, penNormal);
				break;
			}
	}
	/// <summary>
	/// Uses the same octagon and depth selection as gjk_helper, but tests for overlap first. If the
	/// origin lies on the outer side of any edge, it returns false without touching the ref
	/// outputs. On overlap, it draws the octagon and returns true with the shallowest edge's depth,
	/// normal and support point.
	/// </summary>
	bool minkowski_box_box(Box b1, Box b2, ref Vec2 nearPoint, ref Fix penDepth, ref Vec2 penNormal)
	{
			Vec2 v001 = b1.center + b1.right + b1.up;
			Vec2 v011 = b1.center + b1.right - b1.up;
			Vec2 v111 = b1.center - b1.right + b1.up;
			Vec2 v101 = b1.center - b1.right - b1.up;
			
			Vec2 v002 = PhysTools.SupportFun_box(b2, b1.up);
			Vec2 v102 = PhysTools.SupportFun_box(b2, -b1.up);
			Vec2 v012 = PhysTools.SupportFun_box(b2, b1.right);
			Vec2 v112 = PhysTools.SupportFun_box(b2, -b1.right);

			
			Vec2 v0 = v011 - v002;
			Vec2 v1 = v101 - v002;
			Vec2 v2 = v101 - v012;
			Vec2 v3 = v111 - v012;
			
			Vec2 v4 = v111 - v102;
			Vec2 v5 = v001 - v102;
			Vec2 v6 = v001 - v112;
			Vec2 v7 = v011 - v112;

		// A negative cross product of an edge with its start vertex puts the origin outside that
		// edge for this vertex winding; one such edge is enough to separate the boxes.
		if(
			Vec2.Cross(v1 - v0,v0) < 0 		||
			Vec2.Cross(v2 - v1,v1) < 0		||
			Vec2.Cross(v3 - v2,v2) < 0 		||
			Vec2.Cross(v4 - v3,v3) < 0		||
			Vec2.Cross(v5 - v4, v4) < 0 	||
			Vec2.Cross(v6 - v5,v5) < 0 		||
			Vec2.Cross(v7 - v6,v6) < 0 		||
			Vec2.Cross(v0 - v7,v7) < 0 
		)
		{
			return false;
		}
		
		
			Gizmos.DrawLine(v0, v1);
			Gizmos.DrawLine(v1, v2);
			Gizmos.DrawLine(v2, v3);
			Gizmos.DrawLine(v3, v4);
			Gizmos.DrawLine(v4, v5);
			Gizmos.DrawLine(v5, v6);
			Gizmos.DrawLine(v6, v7);
			Gizmos.DrawLine(v7, v0);


			Fix dummy = (Fix) 0.5;


			Fix halfX1 = dummy * b1.inverseExtents.x;
			Fix halfY1 = dummy * b1.inverseExtents.y;
			Fix halfX2 = dummy * b2.inverseExtents.x;
			Fix halfY2 = dummy * b2.inverseExtents.y;

			Vec2 n = Vec2.MulByI(v1 - v0) * halfX1;
			Vec2 n2 = Vec2.MulByI(v3 - v2) * halfY1;
			Vec2 n3 = Vec2.MulByI(v5 - v4) * halfX1;
			Vec2 n4 = Vec2.MulByI(v7 - v6) * halfY1;

			Vec2 nn = Vec2.MulByI(v2 - v1);
			Vec2 n2n = Vec2.MulByI(v4 - v3);
			Vec2 n3n = Vec2.MulByI(v6 - v5);
			Vec2 n4n = Vec2.MulByI(v0 - v7);
			
			// Same orientation test as in gjk_helper, choosing which of b2's half extents scales
			// each b2 edge normal.
			if(  (Vec2.Dot(b1.up,b2.up) < 0) == (Vec2.Cross(b1.up,b2.up)<0) ) {
				nn *= halfY2;
				n2n *= halfX2;
				n3n *= halfY2;
				n4n *= halfX2;
			}
			else
			{
				nn *= halfX2;
				n2n *= halfY2;
				n3n *= halfX2;
				n4n *= halfY2;
			}

			
			Fix penX1 = Vec2.Dot(v0, n);
			Fix penZ1 = Vec2.Dot(v1, nn);
			
			Fix penX2 = Vec2.Dot(v2, n2);
			Fix penZ2 = Vec2.Dot(v3, n2n);
			
			Fix penMinX1 = Vec2.Dot(v4, n3);
			Fix penMinZ1 = Vec2.Dot(v5, n3n);
			
			Fix penMinX2 = Vec2.Dot(v6, n4);
			Fix penMinZ2 = Vec2.Dot(v7, n4n);


			
			Fix minPen = penX1;
			int type = 0;

			if (penX1 < minPen) {
				minPen = penX1;
				type = 0;
			}
			if (penZ1 < minPen) {
				minPen = penZ1;
				type = 1;
			}
			if (penX2 < minPen) {
				minPen = penX2;
				type = 2;
			}
			if(penZ2 < minPen)
			{
				minPen = penZ2;
				type = 3;
			}
			if(penMinX1<minPen)
			{
				minPen = penMinX1;
				type = 4;
			}
			if(penMinZ1 < minPen)
			{
				minPen = penMinZ1;
				type = 5;
			}
			if(penMinX2 < minPen)
			{
				minPen = penMinX2;
				type = 6;
			}
			if(penMinZ2 < minPen)
			{
				minPen = penMinZ2;
				type = 7;
			}
			penDepth = minPen;
			
	
			switch(type)
			{
			case 0:
				
				penNormal = -n;
				nearPoint = PhysTools.SupportFun_box(b2, penNormal);
				return true;
			case 1:
				penNormal = nn;
				nearPoint = PhysTools.SupportFun_box(b1, penNormal);
				return true;
			case 2:
				
				penNormal = -n2;
				nearPoint = PhysTools.SupportFun_box(b2, penNormal);
				return true;
			case 3:
				penNormal = n2n;
				nearPoint = PhysTools.SupportFun_box(b1, penNormal);
				return true;
			case 4:
				
				penNormal = -n3;
				nearPoint = PhysTools.SupportFun_box(b2, penNormal);
				return true;
			case 5:
				penNormal = n3n;
				nearPoint = PhysTools.SupportFun_box(b1, penNormal);
				return true;
			case 6:
				
				penNormal = -n4;
				nearPoint = PhysTools.SupportFun_box(b2, penNormal);
				return true;
			case 7:
				penNormal = n4n;
				nearPoint = PhysTools.SupportFun_box(b1, penNormal);
				return true;
				
			}
			
			return false;
	}



	/// <summary>
	/// Places the contact point for a face-to-face hit between aligned shapes by projecting face B
	/// (b1 to b2) onto the direction of face A (a1 to a2). It expects manifold.normal and
	/// manifold.penetration to be set already, and it may flip the normal. The contact becomes a1
	/// or a2 pushed along the normal by radiusA, or b2 pulled back along the normal by radiusB
	/// minus the penetration.
	/// </summary>
	void clipOverlappingFaces(Vec2 a1,Vec2 a2, Vec2 b1, Vec2 b2,Fix radiusA,Fix radiusB, ref CollisionManifold manifold)
	{
		Vec2 faceA = a2-a1;
		// t1 < 0 puts b1 before a1 along face A; t2 <= 0 means b2 does not pass a2; t4 < 0 puts b2
		// past a1.
		Fix t1 = Vec2.Dot(b1-a1,faceA);
		Fix t2 = Vec2.Dot(b2-a2,faceA);
		Fix t4 = Vec2.Dot(a1-b2,faceA);
		
		bool p1 = t1<Fix.Zero;
		bool p2 = t2<=Fix.Zero;
		bool p4 = t4<Fix.Zero;
		
		
		// b1 starts before a1 and b2 stays within a2: the normal is flipped first, so radiusA
		// moves a1 along the flipped normal.
		if(p1 && p2)
		{
			manifold.normal = -manifold.normal;
			manifold.contactPoint = a1 + manifold.normal*radiusA;
			
			
		}
		else if(!p1 && p2 && p4)
		{
			// Face B starts within face A and ends past a1: the contact sits at b2, pulled back by
			// rb2's share of the radius less the penetration.
			manifold.contactPoint = b2 - manifold.normal*(radiusB-manifold.penetration);
			
		}
		else if(!p1 && p2 && !p4)
		{
			// Face B starts within face A but b2 does not reach past a1: the contact is a1 pushed
			// along the unflipped normal.
			manifold.contactPoint = a1 + manifold.normal*radiusA;
			
		}
		else
		{
			// Remaining case, where b2 runs past a2: the contact is taken at a2 with the normal
			// flipped.
			manifold.normal = -manifold.normal;
			manifold.contactPoint = a2 + manifold.normal*radiusA;
			
		}
		
	}


	/// <summary>
	/// Decides whether the origin projects beyond either end of the pushed-out edge a–b, where a
	/// rounded corner governs instead of the flat edge. A negative dot of b with b−a uses the
	/// corner circleA, and a positive dot of a with b−a uses circleB. In a corner case, it returns
	/// true with penetration −1 if the origin is farther than totalRadius from that corner;
	/// otherwise the normal is the unit corner vector and the penetration is totalRadius minus its
	/// length. For example, with radius 1 and corner (0.3,0.4), the normal is (0.6,0.8) and the
	/// penetration 0.5. It returns false, leaving the manifold untouched, when the origin projects
	/// onto the edge itself.
	/// </summary>
	bool minkowskiFindCircleStuff(Vec2 a, Vec2 b, Vec2 circleB,Vec2 circleA,Fix totalRadius,ref CollisionManifold manifold)
	{
		Vec2 pa = b-a;
		
		Fix distCircleA = Vec2.Dot(a,pa);
		Fix distCircleB = Vec2.Dot(b,pa);
		
		if(Fix.Zero>distCircleB)
		{
			Fix distSqr = Vec2.SqrMagnitude(circleA);
			if(distSqr>totalRadius*totalRadius)
			{
				// −1 is the marker every caller tests for: a penetration below zero means the
				// rounded corners miss.
				manifold.penetration = -Fix.One;
				return true;
			}
			else
			{
				manifold.penetration = Fix.Sqrt(distSqr);
				manifold.normal = circleA/manifold.penetration;
				manifold.penetration = totalRadius-manifold.penetration;
				return true;
			}
		}
		if(Fix.Zero<distCircleA)
		{
			Fix distSqr = Vec2.SqrMagnitude(circleB);
			if(distSqr>totalRadius*totalRadius)
			{
				manifold.penetration = - Fix.One;
				return true;
			}
			else
			{
				manifold.penetration = Fix.Sqrt(distSqr);
				manifold.normal = circleB/manifold.penetration;
				manifold.penetration = totalRadius-manifold.penetration;
				return true;
			}
		}
		return false;

	}






	/// <summary>
	/// Handles rb2's axes lining up with rb1's, where the Minkowski difference of the boxes is a
	/// rectangle that is then pushed out by the summed radius. minkowski_rbox_rbox_looped passes
	/// exactly one of alignment and alignmentPerp as zero, and the other's sign picks which rb2
	/// axes play rb1's up and right. It rejects when the origin is outside any pushed-out side.
	/// Otherwise it takes the shallowest side, sets the normal to that rb1 axis, runs the
	/// corner-circle test, then calls clipOverlappingFaces for the contact.
	/// </summary>
	bool minkowski_rbox_rbox_looped_ParallellAngles(Fix alignment, Fix alignmentPerp,ref RoundedRect rb1,ref RoundedRect rb2, ref CollisionManifold manifold)
	{
		Fix totalRadius = rb1.radius+rb2.radius;

		Vec2 v001 = rb1.box.center + rb1.box.right + rb1.box.up;
		Vec2 v011 = rb1.box.center + rb1.box.right - rb1.box.up;
		Vec2 v111 = rb1.box.center - rb1.box.right + rb1.box.up;
		Vec2 v101 = rb1.box.center - rb1.box.right - rb1.box.up;

		Vec2 p002,p102;

		// Exact comparisons work because the caller passes Fix.Zero literally for the component
		// that was near zero; p002 is the rb2 half axis pointing along rb1's up, and p102 is the
		// half axis chosen with it.
		if(alignment == Fix.Zero && alignmentPerp>Fix.Zero)
		{
			p002 = rb2.box.right;
			p102 = -rb2.box.up;
		}
		else if(alignment == Fix.Zero && alignmentPerp < Fix.Zero)
		{
			p002 = -rb2.box.right;
			p102 = rb2.box.up;
		}
		else if(alignmentPerp == Fix.Zero && alignment < Fix.Zero)
		{
			p002 = -rb2.box.up;
			p102 = -rb2.box.right;
		}
		else
		{
			p002 = rb2.box.up;
			p102 = rb2.box.right;
		}
		
		// rb2's corners expressed in the p102/p002 frame; v002 is at +p102 +p002.
		Vec2 v002 = rb2.box.center + p102 + p002;
		Vec2 v102 = rb2.box.center + p102 - p002;
		Vec2 v012 = rb2.box.center - p102 + p002;
		Vec2 v112 = rb2.box.center - p102 - p002;


		Gizmos.color = Color.blue;
		
		
		// The four corners of the rectangular Minkowski difference, each an rb1 corner minus the
		// rb2 corner on the opposite side in both axes.
		Vec2 v0 = v011 - v012;
		Vec2 v1 = v001 - v112;
		Vec2 v2 = v111 - v102;
		Vec2 v3 = v101 - v002;
		
		
		// rb1's axis directions with the half extents divided out; they serve as side normals and,
		// scaled by totalRadius, push each side outward.
		Vec2 extX = rb1.box.right * rb1.box.inverseExtents.x;
		Vec2 extY = rb1.box.up * rb1.box.inverseExtents.y;
		
		Vec2 extXMin = -extX;
		Vec2 extYMin = -extY;
		
		Vec2 exteXtr = extX * totalRadius;
		Vec2 exteYtr = extY * totalRadius;
		
		Vec2 exteXMintr = -exteXtr;
		Vec2 exteYMintr = -exteYtr;
		
		// bv_k and av_k are the two ends of side k pushed out by totalRadius: side 0 runs v0 to v1
		// along +extX, side 1 runs v1 to v2 along +extY, then −extX and −extY.
		Vec2 bv0 = v0 + exteXtr;
		Vec2 bv1 = v1 + exteYtr;
		Vec2 bv2 = v2 + exteXMintr;
		Vec2 bv3 = v3 + exteYMintr;
		
		Vec2 av0 = v1 + exteXtr;
		Vec2 av1 = v2 + exteYtr;
		Vec2 av2 = v3 + exteXMintr;
		Vec2 av3 = v0 + exteYMintr;
		
		
		// A negative cross product of a side with its end point av puts the origin outside that
		// side, so the rounded shapes cannot touch.
		if(Vec2.Cross(bv0 - av0,av0) < 0
		   || Vec2.Cross(bv1 - av1,av1) < 0
		   || Vec2.Cross(bv2 - av2,av2) < 0
		   || Vec2.Cross(bv3 - av3,av3) < 0
		   )
			return false;
		
			
		// Distance of each pushed-out side from the origin along its axis; the smallest becomes
		// the penetration.
		Fix pen1 = Vec2.Dot(bv0,extX);
		Fix pen2 = Vec2.Dot(bv1,extY);
		Fix pen3 = Vec2.Dot(bv2,extXMin);
		Fix pen4 = Vec2.Dot(bv3,extYMin);
		
		
		Fix minPen = pen1;
		
		int type = 0;
		if (pen1 < minPen) {
			minPen = pen1;
			type = 0;
		}
		if(pen2 < minPen)
		{
			minPen = pen2;
			type = 1;
		}
		if(pen3 < minPen)
		{
			minPen = pen3;
			type = 2;
		}
		if(pen4 < minPen)
		{
			minPen = pen4;
			type = 3;
		}
		
		manifold.penetration = minPen;
		
		
		switch(type)
		{
		case  0:
			Vec2 p = v1 + exteXtr;


			manifold.normal = extX;


			// If the origin lies beyond either end of the chosen side, a rounded corner decides,
			// and a negative penetration from it means no contact; the other cases repeat this.
			if(minkowskiFindCircleStuff(bv0,p,v0,v1,rb1.radius+rb2.radius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
			}
			// Passes rb1's +extX face and the rb2 face paired with it, so clipOverlappingFaces can
			// place the contact within their overlap.
			clipOverlappingFaces(v011,v001,v012,v112,rb1.radius,rb2.radius,ref manifold);
			return true;
			
			
		case 1:
			p = v2 + exteYtr;


			manifold.normal =  extY;

			if(minkowskiFindCircleStuff(bv1,p,v1,v2,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
			}
			clipOverlappingFaces(v001,v111,v112,v102,rb1.radius,rb2.radius,ref manifold);
			
			break;
		case 2:
			p = v3 + exteXMintr;
			

			manifold.normal = extXMin;

			
			if(minkowskiFindCircleStuff(bv2,p,v2,v3,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
			}
			clipOverlappingFaces(v111,v101,v102,v002,rb1.radius,rb2.radius,ref manifold);
			
			
			break;
		case 3:
			p = v0 + exteYMintr;

			manifold.normal = extYMin;

			
			if(minkowskiFindCircleStuff(bv3,p,v3,v0,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
			}
			
			clipOverlappingFaces(v101,v011,v002,v012,rb1.radius,rb2.radius,ref manifold);
			break;
		default:
			return false;
		}
		
		
		return true;
	}



	//buffers shared by the looped overlap test and its helper
	static Vec2[] cornerBuffer = new Vec2[8];
	/// <summary>
	/// outerCornerBuffer[i] is cornerBuffer[i] pushed along normalBuffer[i] by the summed radius,
	/// normalBuffer[i] is the edge normal from slot i to the next, and normalLengths[i] divides
	/// that edge's length out of its normal. Being static, these arrays are shared by every
	/// PhysicsTester and overwritten by each call.
	/// </summary>
	static Vec2[] outerCornerBuffer = new Vec2[8];
	static Vec2[] normalBuffer = new Vec2[8];
	static Fix[] normalLengths = new Fix[8];

	/// <summary>
	/// Rounded-rectangle test for any relative rotation; it writes penetration, normal and contact
	/// point into manifold and returns true on contact. Near-zero alignment or alignmentPerp means
	/// the axes line up and the octagon collapses to a rectangle, so those cases go to
	/// minkowski_rbox_rbox_looped_ParallellAngles. Otherwise it builds the octagon in cornerBuffer
	/// one face at a time, checks each pushed-out edge through checkMinkowskiPoint, leaves at the
	/// first edge with the origin outside, and then picks the shallowest edge.
	/// </summary>
	bool minkowski_rbox_rbox_looped(ref RoundedRect rb1,ref RoundedRect rb2, ref CollisionManifold manifold)
	{

		// alignment measures rb2's up along rb1's up, and alignmentPerp measures rb2's right along
		// rb1's up; their signs tell which rb2 corner lies furthest along rb1's up.
		Fix alignment = Vec2.Dot(rb2.box.up,rb1.box.up);
		Fix alignmentPerp = Vec2.Dot(rb2.box.right,rb1.box.up);

		Vec2 corner;


		bool alignedRight = alignmentPerp < Fix.Zero;
		bool alignedUp = alignment < Fix.Zero;

		// corner is the rb2 corner paired with rb1's bottom face; it is computed before the
		// special cases but used only after them.
		if(!alignedRight && !alignedUp) //aligned corner up right
		{
			corner = rb2.box.center + rb2.box.right + rb2.box.up;
		}
		else if(alignedRight && !alignedUp) //aligned corner up left
		{
			corner = rb2.box.center - rb2.box.right + rb2.box.up;
		}
		else if(alignedUp && !alignedRight) //aligned corner down right
		{
			corner = rb2.box.center + rb2.box.right - rb2.box.up;
		}
		else//aligned corner down left
		{
			corner = rb2.box.center - rb2.box.right - rb2.box.up;
		}

		//special cases;
		if( PhysTools.IsApproximatelyZero(alignment)){


			// rb2's up is perpendicular to rb1's up, so the axes line up swapped; alignmentPerp's
			// sign carries the orientation.
			return minkowski_rbox_rbox_looped_ParallellAngles(Fix.Zero,alignmentPerp,ref rb1,ref rb2,ref manifold);
		}

		if( PhysTools.IsApproximatelyZero(alignmentPerp)){

	
			// rb2's right is perpendicular to rb1's up, so the axes line up directly or reversed,
			// as alignment's sign tells.
			return minkowski_rbox_rbox_looped_ParallellAngles(alignment,Fix.Zero,ref rb1,ref rb2,ref manifold);
		}

		//it is important that we let the cornerBuffer run in cw direction
		cornerBuffer[0] = rb1.box.center + rb1.box.right - rb1.box.up;
		// Even slots hold rb1's corners from (+right,−up) through (−right,−up) and (−right,+up) to
		// (+right,+up); each odd slot copies the next even corner, wrapping 7 to 0.
		cornerBuffer[2] = rb1.box.center - rb1.box.right - rb1.box.up;
		cornerBuffer[4] = rb1.box.center - rb1.box.right + rb1.box.up;
		cornerBuffer[6] = rb1.box.center + rb1.box.right + rb1.box.up;
		
		// After the subtractions below, slots i and i+1 for even i share one rb2 point and span an
		// rb1 face, while slots i+1 and i+2 share one rb1 corner and span an rb2 face.
		cornerBuffer[1] = cornerBuffer[2];
		cornerBuffer[3] = cornerBuffer[4];
		cornerBuffer[5] = cornerBuffer[6];
		cornerBuffer[7] = cornerBuffer[0];



		Fix totalRadius = rb1.radius + rb2.radius;

		Fix dummy = (Fix) 0.5;


		
		//t is the parameter away from center(half times inverted extent)
		normalLengths[0] = dummy * rb1.box.inverseExtents.x;
		// Even entries scale rb1's faces: slots 0 and 4 run along its right axis and slots 2 and 6
		// along its up axis, so they take the x and y factors.
		normalLengths[2] = dummy * rb1.box.inverseExtents.y;
		normalLengths[4] = normalLengths[0];
		normalLengths[6] = normalLengths[2];



		Fix halfX2 = dummy * rb2.box.inverseExtents.x;
		Fix halfY2 = dummy * rb2.box.inverseExtents.y;
		

		// Odd entries scale rb2's faces; whether alignedRight equals alignedUp decides which rb2
		// axis each odd edge runs along.
		if((alignedRight) == (alignedUp)) {
			normalLengths[1]= halfY2;
			normalLengths[3]= halfX2;
			normalLengths[5]= halfY2;
			normalLengths[7]= halfX2;

		}
		else
		{
			normalLengths[1]= halfX2;
			normalLengths[3]= halfY2;
			normalLengths[5]= halfX2;
			normalLengths[7]= halfY2;
		}
		
		// line starts at rb1's up, matching corner, and is turned by MulByNegI before each later
		// support query.
		Vec2 line = rb1.box.up;


		// The first pair becomes rb1's bottom face minus rb2's corner furthest along rb1's up.
		cornerBuffer[0] -= corner;
		cornerBuffer[1] -= corner;


		// True means the origin is outside this pushed-out edge, so there is no contact; later
		// slots keep data from an earlier call.
		if(checkMinkowskiPoint(0,1,totalRadius))
			return false;
		
		Gizmos.color = Color.cyan; 
		Gizmos.DrawLine(cornerBuffer[0],cornerBuffer[1]);
		Gizmos.color = Color.black;
		
		// i takes 2, 4 and 6. Each pass turns line and subtracts rb2's support along it from the
		// next rb1 face, so line points along rb1's right, down and left in turn, opposite the
		// outward side of the face it pairs with. Both ends of an edge must be shifted before that
		// edge is checked, which is why the joining rb2 edge (i−1, i) is checked only after slot i
		// moves.
		for (int i = 2; i < 7; i+=2) {
			line = Vec2.MulByNegI(line);
			corner = PhysTools.SupportFun_box(rb2.box,line);
			cornerBuffer[i] -= corner;
			cornerBuffer[i + 1] -= corner;



			
			if(checkMinkowskiPoint(i-1,i,totalRadius))
				return false;
			
			if(checkMinkowskiPoint(i,i+1,totalRadius))
				return false;

		}

		// Closing rb2 edge from slot 7 back to slot 0; only after this check are all eight normals
		// and outer corners filled.
		if(checkMinkowskiPoint(7,0,totalRadius))
			return false;


		// Smallest distance from the origin to a pushed-out edge line; a strict-less scan keeps
		// the lower index on ties.
		Fix overlapPen = Fix.MaxValue;

		int i1 = 0;
		
		for(int i = 0; i < outerCornerBuffer.Length; ++i) {

			Fix dist = Vec2.Dot(outerCornerBuffer[i],normalBuffer[i]);
			if(dist < overlapPen) {
				overlapPen = dist;
				i1 = i;
			}
		}
		
		Gizmos.color = Color.red;
		manifold.penetration = overlapPen;
		
		// j is the slot after i1, wrapping 7 to 0; together with outerCornerBuffer[i1], it gives
		// the two ends of the chosen pushed-out edge.
		int j = (i1 == 7) ? 0 : i1+1;
		
	

		Vec2 secondPointOnSegment;
		secondPointOnSegment = cornerBuffer[j] + normalBuffer[i1] * totalRadius;



		switch(i1)
		{
			// Even slots are rb1 faces: the normal is negated for the corner test and the contact
			// query, the contact is rb2's box support moved by rb2's radius less the penetration,
			// and the normal is negated back.
			case 0:
			case 2:
			case 4:
			case 6:
				manifold.normal = -normalBuffer[i1];
				if(minkowskiFindCircleStuff(outerCornerBuffer[i1],secondPointOnSegment,cornerBuffer[i1],cornerBuffer[j],totalRadius,ref manifold))
				{
					if(manifold.penetration<Fix.Zero)
					{
						return false;
					}
				}
				
				manifold.contactPoint = (PhysTools.SupportFun_box(rb2.box, manifold.normal) + manifold.normal * (rb2.radius - manifold.penetration));
				manifold.normal = -manifold.normal;
				
				break;

			// Odd slots are rb2 faces. After a corner hit, the contact is rb1's rounded support
			// against the corner normal and the normal is then flipped; otherwise the face normal
			// is kept and the contact is rb1's rounded support along it.
			default:
				manifold.normal = normalBuffer[i1];
				if(minkowskiFindCircleStuff(outerCornerBuffer[i1],secondPointOnSegment,cornerBuffer[i1],cornerBuffer[j],totalRadius,ref manifold))
				{
					if(manifold.penetration<Fix.Zero)
					{
						return false;
					}

					manifold.contactPoint =  PhysTools.SupportFun_RoundedRect(rb1, -manifold.normal);
					manifold.normal = -manifold.normal;
				}
				else
				{
					manifold.contactPoint =  PhysTools.SupportFun_RoundedRect(rb1, manifold.normal);
				}
				break;
		}

		return true;
	}

	/// <summary>
	/// Fills normalBuffer[i] with the edge from slot i to slot i2, turned by MulByI and scaled by
	/// normalLengths[i], and stores slot i pushed along it by totalRadius in outerCornerBuffer[i].
	/// Returns true when a cross-product sign puts the origin outside that pushed-out edge. Both
	/// slots must already have had their rb2 support subtracted.
	/// </summary>
	bool checkMinkowskiPoint(int i, int i2, Fix totalRadius)
	{
		normalBuffer[i] = Vec2.MulByI(cornerBuffer[i2]-cornerBuffer[i]) * normalLengths[i];

		Vec2 normalAddition = normalBuffer[i] * totalRadius;

		Vec2 tempBufferOri = cornerBuffer[i2] + normalAddition;
		outerCornerBuffer[i] = cornerBuffer[i] + normalAddition;
		return Vec2.Cross(outerCornerBuffer[i] - tempBufferOri,tempBufferOri) > 0;
	}






	/// <summary>
	/// Unrolled form of the rounded-rectangle test. It builds the octagon as gjk_helper does,
	/// pushes each edge out by the summed radius along its normal, and rejects if a positive cross
	/// test fails any pushed-out edge; unlike the looped form, it has no branch for aligned axes.
	/// The shallowest edge gives penetration and normal, the corner-circle test may replace them,
	/// and the contact is rb2's rounded support for rb1 faces or rb1's for rb2 faces.
	/// </summary>
	bool minkowski_rbox_rbox(ref RoundedRect rb1,ref RoundedRect rb2, ref CollisionManifold manifold)
	{

		Fix totalRadius = rb1.radius+rb2.radius;
		
		Vec2 v001 = rb1.box.center + rb1.box.right + rb1.box.up;
		Vec2 v011 = rb1.box.center + rb1.box.right - rb1.box.up;
		Vec2 v111 = rb1.box.center - rb1.box.right + rb1.box.up;
		Vec2 v101 = rb1.box.center - rb1.box.right - rb1.box.up;
		
		Vec2 v002 = PhysTools.SupportFun_box(rb2.box, rb1.box.up);
		Vec2 v102 = PhysTools.SupportFun_box(rb2.box, -rb1.box.up);
		Vec2 v012 = PhysTools.SupportFun_box(rb2.box, rb1.box.right);
		Vec2 v112 = PhysTools.SupportFun_box(rb2.box, -rb1.box.right);
		
		
		
		Vec2 v0 = v011 - v002;
		Vec2 v1 = v101 - v002;
		Vec2 v2 = v101 - v012;
		Vec2 v3 = v111 - v012;
		Vec2 v4 = v111 - v102;
		Vec2 v5 = v001 - v102;
		Vec2 v6 = v001 - v112;
		Vec2 v7 = v011 - v112;
		
		
		Fix halfX1 = (Fix) 0.5 * rb1.box.inverseExtents.x;
		Fix halfY1 = (Fix) 0.5 * rb1.box.inverseExtents.y;
		Fix halfX2 = (Fix) 0.5 * rb2.box.inverseExtents.x;
		Fix halfY2 = (Fix) 0.5 * rb2.box.inverseExtents.y;
		
		Vec2 minNx1 = Vec2.MulByI(v1 - v0) * halfX1;
		Vec2 minNz1 = Vec2.MulByI(v3 - v2) * halfY1;
		Vec2 minNx2 = Vec2.MulByI(v5 - v4) * halfX1;
		Vec2 minNz2 = Vec2.MulByI(v7 - v6) * halfY1;
		
		Vec2 Nx12 = Vec2.MulByI(v2 - v1);
		Vec2 Nz12 = Vec2.MulByI(v4 - v3);
		Vec2 Nx22 = Vec2.MulByI(v6 - v5);
		Vec2 Nz22 = Vec2.MulByI(v0 - v7);
		

		
		if(  (Vec2.Dot(rb1.box.up,rb2.box.up) < 0) == (Vec2.Cross(rb1.box.up,rb2.box.up)<0) ) {
			Nx12 *= halfY2;
			Nz12 *= halfX2;
			Nx22 *= halfY2;
			Nz22 *= halfX2;
		}
		else
		{
			Nx12 *= halfX2;
			Nz12 *= halfY2;
			Nx22 *= halfX2;
			Nz22 *= halfY2;
		}
		
		
		// bv_k is edge k's normal scaled by the summed radius; av_k and cv_k are edge k's start
		// and end pushed out by it.
		Vec2 bv0 = minNx1 * totalRadius;
		Vec2 bv1 = Nx12 * totalRadius;
		Vec2 bv2 = minNz1 * totalRadius;
		Vec2 bv3 = Nz12 * totalRadius;
		Vec2 bv4 = minNx2 * totalRadius;
		Vec2 bv5 = Nx22 * totalRadius;
		Vec2 bv6 = minNz2 * totalRadius;
		Vec2 bv7 = Nz22 * totalRadius;
		
		Vec2 av0 = v0 + bv0;
		Vec2 av1 = v1 + bv1;
		Vec2 av2 = v2 + bv2;
		Vec2 av3 = v3 + bv3;
		Vec2 av4 = v4 + bv4;
		Vec2 av5 = v5 + bv5;
		Vec2 av6 = v6 + bv6;
		Vec2 av7 = v7 + bv7;
		
		Vec2 cv0 = v1 + bv0;
		Vec2 cv1 = v2 + bv1;
		Vec2 cv2 = v3 + bv2;
		Vec2 cv3 = v4 + bv3;
		Vec2 cv4 = v5 + bv4;
		Vec2 cv5 = v6 + bv5;
		Vec2 cv6 = v7 + bv6;
		Vec2 cv7 = v0 + bv7;
		
		
		
		//these are inward facing surfaces we are facing. We wouldnt collide in that case if we pick it
		
		if(Vec2.Cross(av0 - cv0,cv0) > 0
		   || Vec2.Cross(av1 - cv1,cv1) > 0
		   || Vec2.Cross(av2 - cv2,cv2) > 0
		   || Vec2.Cross(av3 - cv3,cv3) > 0
		   || Vec2.Cross(av4 - cv4,cv4) > 0
		   || Vec2.Cross(av5 - cv5,cv5) > 0
		   || Vec2.Cross(av6 - cv6,cv6) > 0
		   || Vec2.Cross(av7 - cv7,cv7) > 0
		   )
			return false;
		
		
		
		// Depth of each pushed-out edge: its start point dotted with its normal.
		Fix pen1 = Vec2.Dot(av0,minNx1);
		Fix pen2 = Vec2.Dot(av1,Nx12);
		Fix pen3 = Vec2.Dot(av2,minNz1);
		Fix pen4 = Vec2.Dot(av3,Nz12);
		Fix pen5 = Vec2.Dot(av4,minNx2);
		Fix pen6 = Vec2.Dot(av5,Nx22);
		Fix pen7 = Vec2.Dot(av6,minNz2);
		Fix pen8 = Vec2.Dot(av7,Nz22);
		
		Gizmos.color = Color.red;
		
		Fix minPen = pen1;
		
		int type = 0;
		if (pen1 < minPen) {
			minPen = pen1;
			type = 0;
		}
		if(pen2 < minPen)
		{
			minPen = pen2;
			type = 1;
		}
		if(pen3 < minPen)
		{
			minPen = pen3;
			type = 2;
		}
		if(pen4 < minPen)
		{
			minPen = pen4;
			type = 3;
		}
		if(pen5 < minPen)
		{
			minPen = pen5;
			type = 4;
		}
		if(pen6 < minPen)
		{
			minPen = pen6;
			type = 5;
		}
		if(pen7 < minPen)
		{
			minPen = pen7;
			type = 6;
		}
		if(pen8 < minPen)
		{
			minPen = pen8;
			type = 7;
		}
		
		manifold.penetration = minPen;
		
		
		switch(type)
		{
		// rb1 face: the normal is the negated edge normal, and the contact is rb2's rounded
		// support along it, whether or not a corner circle replaced the normal.
		case  0:
			Vec2 p = v1 + bv0;
			manifold.normal = -minNx1;
			if(minkowskiFindCircleStuff(av0,p,v0,v1,rb1.radius+rb2.radius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
			}
			manifold.contactPoint = PhysTools.SupportFun_RoundedRect(rb2, manifold.normal);
			return true;
			
			
			
		// rb2 face: a corner hit flips the circle's normal before rb1's rounded support is taken
		// along it.
		case 1:
			p = v2 + bv1;
			manifold.normal = Nx12;
			if(minkowskiFindCircleStuff(av1,p,v1,v2,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
				manifold.normal = -manifold.normal;
				
			}
			manifold.contactPoint = PhysTools.SupportFun_RoundedRect(rb1, manifold.normal);
			return true;
			
		case 2:
			p = v3 + bv2;
			manifold.normal = -minNz1;
			
			
			
			if(minkowskiFindCircleStuff(av2,p,v2,v3,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
				
				
			}
			
			manifold.contactPoint =  PhysTools.SupportFun_RoundedRect(rb2, manifold.normal);
			return true;
		case 3:
			p = v4 + bv3;
			manifold.normal = Nz12;
			
			if(minkowskiFindCircleStuff(av3,p,v3,v4,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
				manifold.normal = -manifold.normal;
				
			}
			manifold.contactPoint =  PhysTools.SupportFun_RoundedRect(rb1, manifold.normal);
			return true;
			
		case 4:
			p = v5 + bv4;
			manifold.normal = -minNx2;
			

			
			if(minkowskiFindCircleStuff(av4,p,v4,v5,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
				
			}
			
			manifold.contactPoint =  PhysTools.SupportFun_RoundedRect(rb2, manifold.normal);
			return true;
		case 5:
			p = v6 + bv5;
			manifold.normal = Nx22;
			
			if(minkowskiFindCircleStuff(av5,p,v5,v6,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
				manifold.normal = -manifold.normal;
				
				
			}
			manifold.contactPoint =  PhysTools.SupportFun_RoundedRect(rb1, manifold.normal);
			return true;
			
		case 6:
			p = v7 + bv6;
			manifold.normal = -minNz2;
			
			if(minkowskiFindCircleStuff(av6,p,v6,v7,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
				
			}
			
			manifold.contactPoint =  PhysTools.SupportFun_RoundedRect(rb2, manifold.normal);
			return true;
		case 7:
			p = v0 + bv7;
			manifold.normal = Nz22;
			
			if(minkowskiFindCircleStuff(av7,p,v7,v0,totalRadius,ref manifold))
			{
				if(manifold.penetration < Fix.Zero)
				{
					return false;
				}
				manifold.normal = -manifold.normal;
				
				
			}
			manifold.contactPoint =  PhysTools.SupportFun_RoundedRect(rb1, manifold.normal);
			return true;
		}
		
		return false;
		
	}



	/// <summary>
	/// Two-dimensional GJK overlap test between boxes that draws each support point and simplex as
	/// it goes. Whenever a new support point does not get past the origin along the search
	/// direction, the boxes are apart and it returns false. When the origin lies on an edge line or
	/// inside the triangle, gjk_helper fills nearPoint, penDepth and penNormal and it returns true.
	/// After 1000 steps without a decision, it returns false with the defaults set at the top.
	/// </summary>
	bool 
	GJK_box2box(Box b1, Box b2, out Vec2 nearPoint, out Fix penDepth, out Vec2 penNormal) {

		penNormal = Vec2.up;
		penDepth = Fix.Zero;
		nearPoint = Vec2.zero;
		colorForSimplex = 0;
		
		Vec2 dir = b1.center - b2.center;
		
		Vec2 supA = PhysTools.SupportFun_box(b1, dir) - PhysTools.SupportFun_box(b2, -dir);
		
		
		Gizmos.DrawWireSphere(supA, 0.2f);
		
		
		Simplex simplex = new Simplex(); 
		simplex.c = supA;
		simplex.count = 1;
		
		// The first search direction points from the first support point toward the origin.
		dir = -simplex.c;
		
		for(int i = 0; i < 1000; i++)
		{
			switch(simplex.count)
			{
			case 1:
				//two vertices of the first triangle shared

				Vec2 supB = PhysTools.SupportFun_box(b1, dir) - PhysTools.SupportFun_box(b2, -dir);
				
				
				Gizmos.DrawWireSphere(supB, 0.2f);
				
				// A support point with a negative dot on dir stops short of the origin, so the
				// difference cannot contain it.
				if(Vec2.Dot(supB,dir) < Fix.Zero)
				{
					return false;
				}

				simplex.b = supB;

				++simplex.count;
				Gizmos.color = Color.yellow;

				//backwards half circle test
				Vec2 edgeVec = simplex.b - simplex.c;

				// Triple product of the edge, the vector to the origin and the edge again, the
				// usual GJK way to get the edge normal on the origin's side; zero means the origin
				// lies on the edge's line.
				Vec2 tripleProdBCO = PhysTools.TripleProduct(edgeVec, -simplex.c, edgeVec);

				if(tripleProdBCO == Vec2.zero)
				{
					gjk_helper(b1, b2, ref nearPoint, ref penDepth, ref penNormal);

					return true;
				}


				Gizmos.DrawRay(0.5f * (Vector3) (simplex.c + simplex.b), ((Vector3) tripleProdBCO).normalized);

				dir = tripleProdBCO;
				
			
				break;

			case 2:
				//one vertex shared	need to see which is which
				Vec2 supC = PhysTools.SupportFun_box(b1, dir) - PhysTools.SupportFun_box(b2, -dir);

				
				Gizmos.DrawWireSphere(supC, 0.2f);
				if(Vec2.Dot(supC,dir) < Fix.Zero)
				{
					
					return false;
				}
				
				simplex.a = supC;
				
				++simplex.count;
				
				break;
			
			// Triangle with a newest. If the origin is beyond edge ab (away from c), keep a and b
			// and search along that normal; otherwise apply the same test to edge ac; otherwise
			// the origin is enclosed.
			case 3:
				
				//triangle
				drawSimplex(simplex);

				Vec2 ca3 = simplex.c - simplex.a;
				Vec2 ba3 = simplex.b - simplex.a;
				Vec2 ao3 = -simplex.a;
				
				// baPerp is the normal of edge ab pointing away from c; a zero result is taken as
				// a hit.
				Vec2 baPerp = -PhysTools.TripleProduct(ba3, ca3, ba3);

				if(baPerp == Vec2.zero)
				{

					gjk_helper(b1, b2, ref nearPoint, ref penDepth, ref penNormal);
					
					return true;
				}
				Gizmos.color =Color.green;
				Gizmos.DrawRay(0.5f * (Vector3) (simplex.b + simplex.a), ((Vector3) baPerp).normalized);
				
				
				
				if(Vec2.Dot(ao3,baPerp) > Fix.Zero)
				{
					simplex.c = simplex.b;
					simplex.b = simplex.a;
					simplex.count = 2;
					dir = baPerp;
					break;
				}
				
				
				// caPerp is the normal of edge ac pointing away from b.
				Vec2 caPerp = -PhysTools.TripleProduct(ca3, ba3, ca3);

				
				Gizmos.color =Color.cyan;
				Gizmos.DrawRay(0.5f * (Vector3) (simplex.c + simplex.a), ((Vector3) caPerp).normalized);



				if(caPerp == Vec2.zero)
				{
					gjk_helper(b1, b2, ref nearPoint, ref penDepth, ref penNormal);
					
					return true;
				}
				if(Vec2.Dot(ao3,caPerp) > Fix.Zero)
				{
					simplex.b = simplex.a;
					simplex.count = 2;
					dir =caPerp;
					break;
				}
				gjk_helper(b1, b2, ref nearPoint, ref penDepth, ref penNormal);
				
				return true;
			}
			
		}
		return false;
	}



	/// <summary>
	/// Same GJK loop as the overload above, returning only whether the boxes overlap; each place
	/// that overload calls gjk_helper returns true here directly.
	/// </summary>
	bool 
	GJK_box2box(Box b1, Box b2) {
		
		colorForSimplex = 0;
		
		Vec2 dir = b1.center - b2.center;
		
		Vec2 supA = PhysTools.SupportFun_box(b1, dir) - PhysTools.SupportFun_box(b2, -dir);
		
		
		Gizmos.DrawWireSphere(supA, 0.2f);
		
		
		Simplex simplex = new Simplex(); 
		simplex.c = supA;
		simplex.count = 1;
		
		dir = -simplex.c;
		
		for(int i = 0; i < 1000; i++)
		{
			switch(simplex.count)
			{
			case 1:
				//two vertices of the first triangle shared
				
				Vec2 supB = PhysTools.SupportFun_box(b1, dir) - PhysTools.SupportFun_box(b2, -dir);
				
				
				Gizmos.DrawWireSphere(supB, 0.2f);
				
				if(Vec2.Dot(supB,dir) < Fix.Zero)
				{
					return false;
				}
				
				simplex.b = supB;
				
				++simplex.count;
				Gizmos.color = Color.yellow;
				
				//backwards half circle test
				Vec2 edgeVec = simplex.b - simplex.c;
				
				Vec2 tripleProdBCO = PhysTools.TripleProduct(edgeVec, -simplex.c, edgeVec);
				
				if(tripleProdBCO == Vec2.zero)
				{
					//early hit
					return true;
				}
				
				
				Gizmos.DrawRay(0.5f * (Vector3) (simplex.c + simplex.b), ((Vector3) tripleProdBCO).normalized);
				
				dir = tripleProdBCO;
				
				
				break;
				
			case 2:
				//one vertex shared	need to see which is which
				Vec2 supC = PhysTools.SupportFun_box(b1, dir) - PhysTools.SupportFun_box(b2, -dir);
				
				
				Gizmos.DrawWireSphere(supC, 0.2f);
				if(Vec2.Dot(supC,dir) < Fix.Zero)
				{
					
					return false;
				}
				
				simplex.a = supC;
				
				++simplex.count;
				
				break;
				
			case 3:
				
				//triangle
				drawSimplex(simplex);
				
				Vec2 ca3 = simplex.c - simplex.a;
				Vec2 ba3 = simplex.b - simplex.a;
				Vec2 ao3 = -simplex.a;
				
				Vec2 baPerp = -PhysTools.TripleProduct(ba3, ca3, ba3);
				
				if(baPerp == Vec2.zero)
				{
					//early hit
					return true;
				}
				Gizmos.color =Color.green;
				Gizmos.DrawRay(0.5f * (Vector3) (simplex.b + simplex.a), ((Vector3) baPerp).normalized);
				
				
				
				if(Vec2.Dot(ao3,baPerp) > Fix.Zero)
				{
					simplex.c = simplex.b;
					simplex.b = simplex.a;
					simplex.count = 2;
					dir = baPerp;
					break;
				}
				
				
				Vec2 caPerp = -PhysTools.TripleProduct(ca3, ba3, ca3);
				
				
				Gizmos.color =Color.cyan;
				Gizmos.DrawRay(0.5f * (Vector3) (simplex.c + simplex.a), ((Vector3) caPerp).normalized);
				
				
				
				if(caPerp == Vec2.zero)
				{
					//early hit
					return true;
				}
				if(Vec2.Dot(ao3,caPerp) > Fix.Zero)
				{
					simplex.b = simplex.a;
					simplex.count = 2;
					dir =caPerp;
					break;
				}
				//early hit
				return true;
			}
			
		}
		return false;
	}



	/// <summary>
	/// Draws the triangle c, b, a in the next palette colour and advances colorForSimplex, wrapping
	/// after the last entry of colors.
	/// </summary>
	void drawSimplex(Simplex simplex)
	{
		
		Gizmos.color = colors[colorForSimplex];
		colorForSimplex = (colorForSimplex+1) % colors.Length;
		Gizmos.DrawLine(simplex.c, simplex.b);
		Gizmos.DrawLine(simplex.b, simplex.a);
		Gizmos.DrawLine(simplex.a, simplex.c);
	}


	/// <summary>
	/// Draws the Minkowski difference of two boxes by brute force: all 16 differences of a b1
	/// corner and a b2 corner, with every point joined to every point, so the outer lines trace the
	/// convex hull. OnDrawGizmos passes RoundedRect values, so it uses the other overload.
	/// </summary>
	void drawMinkowskiDifference(Box b1, Box b2)
	{
		
		Vec2 v001 = b1.center + b1.right + b1.up;
		Vec2 v011 = b1.center + b1.right - b1.up;
		Vec2 v111 = b1.center - b1.right + b1.up;
		Vec2 v101 = b1.center - b1.right - b1.up;
		
		Vec2 v002 = b2.center + b2.right + b2.up;
		Vec2 v012 = b2.center + b2.right - b2.up;
		Vec2 v112 = b2.center - b2.right + b2.up;
		Vec2 v102 = b2.center - b2.right - b2.up;
		
		// 16 points give 256 lines, including a zero-length line from each point to itself.
		List<Vector3> buffer = new List<Vector3>();
		buffer.Add(v001 - v002);
		buffer.Add(v001 - v012);
		buffer.Add(v001 - v112);
		buffer.Add(v001 - v102);
		
		buffer.Add(v011 - v002);
		buffer.Add(v011 - v012);
		buffer.Add(v011 - v112);
		buffer.Add(v011 - v102);
		
		buffer.Add(v111 - v002);
		buffer.Add(v111 - v012);
		buffer.Add(v111 - v112);
		buffer.Add(v111 - v102);
		
		buffer.Add(v101 - v002);
		buffer.Add(v101 - v012);
		buffer.Add(v101 - v112);
		buffer.Add(v101 - v102);
		
		Gizmos.color = Color.black;
		
		for (int i=0; i < buffer.Count; i++) {
			for (int j=0; j < buffer.Count; j++) {
				Gizmos.DrawLine(buffer[i], buffer[j]);
			}
		}
	}




	/// <summary>
	/// Draws the octagon of corner differences built as in gjk_helper, a circle of the summed
	/// radius at each vertex, and each edge pushed sideways by that radius, which together outline
	/// the Minkowski difference of the rounded shapes.
	/// </summary>
	void drawMinkowskiDifference(RoundedRect rb1, RoundedRect rb2)
	{
		
		Vec2 v001 = rb1.box.center + rb1.box.right + rb1.box.up;
		Vec2 v011 = rb1.box.center + rb1.box.right - rb1.box.up;
		Vec2 v111 = rb1.box.center - rb1.box.right + rb1.box.up;
		Vec2 v101 = rb1.box.center - rb1.box.right - rb1.box.up;
		
		Vec2 v002,v102,v012,v112;
		
		v002 = PhysTools.SupportFun_box(rb2.box, rb1.box.up);
		v102 = PhysTools.SupportFun_box(rb2.box, -rb1.box.up);
		v012 = PhysTools.SupportFun_box(rb2.box, rb1.box.right);
		v112 = PhysTools.SupportFun_box(rb2.box, -rb1.box.right);
		
		Vec2 pen1 = v011 - v002;
		Vec2 pen2 = v101 - v002;
		Vec2 pen3 = v101 - v012;
		Vec2 pen4 = v111 - v012;
		Vec2 pen5 = v111 - v102;
		Vec2 pen6 = v001 - v102;
		Vec2 pen7 = v001 - v112;
		Vec2 pen8 = v011 - v112;
		
		
		Gizmos.DrawLine(pen1,pen2);
		Gizmos.DrawLine(pen2,pen3);
		Gizmos.DrawLine(pen3,pen4);
		Gizmos.DrawLine(pen4,pen5);
		Gizmos.DrawLine(pen5,pen6);
		Gizmos.DrawLine(pen6,pen7);
		Gizmos.DrawLine(pen7,pen8);
		Gizmos.DrawLine(pen8,pen1);
		
		
		List<Vector3> buffer = new List<Vector3>();
		buffer.Add(pen1);
		buffer.Add(pen2);
		buffer.Add(pen3);
		buffer.Add(pen4);
		buffer.Add(pen5);
		buffer.Add(pen6);
		buffer.Add(pen7);
		buffer.Add(pen8);
		
		for (int i=0; i < buffer.Count; i++) {
			// The radius comes from the radius and radius2 fields rather than rb1 and rb2;
			// OnDrawGizmos builds the rounded rects from those same fields, so the two agree
			// there.
			Gizmos.DrawWireSphere(buffer[i], (float) (radius+radius2));
		}
		
		// Repeating the first vertex closes the loop for the edge pass below.
		buffer.Add(pen1);
		
		for(int i = 0; i < buffer.Count-1; i++)
		{
			Vec2 v0t = (Vec2) buffer[i];
			Vec2 v1t = (Vec2) buffer[i + 1];
			
			// NormalizedSafe gives the edge direction, so MulByI of this offset moves the edge
			// sideways by the summed radius.
			Vec2 offValueDummy = Vec2.NormalizedSafe( v1t - v0t) * (radius + radius2);
			
			Gizmos.DrawLine(v0t + Vec2.MulByI(offValueDummy), v1t + Vec2.MulByI(offValueDummy));
		}
	}








	/// <summary>
	/// Gizmo pass that tests pos2 against DetPhysics' first rounded-rect collider, casts a ray from
	/// pos2 against a rounded rect built from the transform's axes, and draws that rect and a
	/// second box oriented by upVector2. Unity does not call it under this name.
	/// </summary>
	void OnDrawGizmos_old()
	{
		DetPhysics det = DetPhysics.Get();
		if (det==null)
			return;
		
		upVector2 = Vec2.NormalizedSafe(upVector2);
		
		Box b1 = new Box() {
			center = pos1,
			layer = 1,
			right = (Vec2) base.transform.right * extents1.x,
			up =  (Vec2) base.transform.up * extents1.y,
			inverseExtents = new Vec2(Fix.One/extents1.x, Fix.One/extents1.y)
		};
		RoundedRect rb1 = new RoundedRect() { box = b1, layer = 1, radius = radius};
		
		
		Gizmos.color = Color.black;
		
		
		// Needs at least one entry in DetPhysics.Get().roundedRects.colliders; the colour turns
		// green when pos2 lies inside the first one.
		if(DetPhysics.Get().roundedRects.colliders[0].OverlapPoint(pos2))
			Gizmos.color = Color.green;
		else
			Gizmos.color = Color.red;
		
		
		
		Gizmos.DrawWireSphere(pos2, 10);
		
		
		// The ray direction comes from rotation scaled by 0.01, the same field that turns the
		// first box in OnDrawGizmos.
		Fix angle = rotation * (Fix) 0.01f;
		Fix scale = (Fix) 1000;
		Fix penDepth = (Fix) 1000;
		
		// On a hit, scale sets the length of the drawn ray, and penDepth marks a second point
		// further down; on a miss, a 10-unit line is drawn instead.
		if(Raycast.RayCastRoundedRect(pos2,new Vec2(angle),rb1,out scale,out penDepth))
		{
			
			Gizmos.color = Color.green;
			
			Gizmos.DrawLine(pos2,pos2 + new Vec2(angle) * scale);
		}
		else
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(pos2,pos2 + new Vec2(angle) * (Fix) 10);
		}
		
		
		
		Gizmos.DrawWireSphere((Vector2)(pos2 + new Vec2(angle)*scale),0.1f);
		Gizmos.DrawWireSphere((Vector2)(pos2 + new Vec2(angle)*penDepth),0.3f);
		
		Gizmos.color = Color.blue;
		
		DetPhysics det2 = DetPhysics.Get();
		// Top and bottom edges pushed out by radius along up, left and right edges pushed out
		// along right, then corner circles, together tracing the rounded rect.
		Vector3 extentB1 = ((Vector3) base.transform.right * ((float)extents1.x + (float)radius));
		Vector3 extentHB1 = ((Vector3) base.transform.up * ((float)extents1.y + (float)radius));
		Vector3 extentE = ( (Vector3) base.transform.right * (float) extents1.x);
		Vector3 extentEH = ( (Vector3) base.transform.up * (float) extents1.y);
		
		Vector3 center = (Vector3) (pos1);
		
		Vector3 b1001 = center + extentE + extentHB1;
		Vector3 b1101 = center - extentE + extentHB1;
		Vector3 b1011 = center + extentE - extentHB1;
		Vector3 b1111 = center - extentE - extentHB1;
		
		Gizmos.DrawLine(b1001,b1101);
		Gizmos.DrawLine(b1011,b1111);
		
		b1001 = center + extentB1 + extentEH;
		b1101 = center - extentB1 + extentEH;
		b1011 = center + extentB1 - extentEH;
		b1111 = center - extentB1 - extentEH;
		
		Gizmos.DrawLine(b1101,b1111);
		Gizmos.DrawLine(b1001,b1011);
		
		b1001 = center + extentE + extentEH;
		b1101 = center - extentE + extentEH;
		b1011 = center + extentE - extentEH;
		b1111 = center - extentE - extentEH;
		
		Gizmos.DrawWireSphere(b1001, (float)radius);
		Gizmos.DrawWireSphere(b1011, (float)radius);
		Gizmos.DrawWireSphere(b1101, (float)radius);
		Gizmos.DrawWireSphere(b1111, (float)radius);
		
		
		// The second box's right axis is MulByNegI of upVector2, so upVector2 sets its orientation
		// and extents2 its size.
		Vector3 right2 = (Vector3) ( Vec2.MulByNegI(upVector2)  * extents2.x);
		Vector3 up2 = (Vector3) (upVector2 * extents2.y);
		center = (Vector3) pos2;
		
		b1001 = center + right2 + up2;
		b1101 = center - right2 + up2;
		b1011 = center + right2 - up2;
		b1111 = center - right2 - up2;
		
		Gizmos.DrawLine(b1001,b1101);
		Gizmos.DrawLine(b1011,b1111);
		Gizmos.DrawLine(b1101,b1111);
		Gizmos.DrawLine(b1001,b1011);
		
	}
	
	void Awake()
	{
	}
	
	void Start () {
		
	}
	/// <summary>
	/// Benchmark body: builds the same two rounded rects as OnDrawGizmos once, then runs
	/// PhysTools.CollisionTest iterations times, discarding the results.
	/// </summary>
	void testOldCollisionTest() {
		upVector2 = Vec2.NormalizedSafe(upVector2);

		Box b1 = new Box() {
			center = pos1,
			layer = 1,
			right = new Vec2(rotation) * extents1.x,
				up =  Vec2.MulByI(new Vec2(rotation)) * extents1.y,
				inverseExtents = new Vec2(Fix.One/extents1.x, Fix.One/extents1.y)
		};
		
		Box b2 = new Box() {
			center = pos2,
			layer = 1,
			right = new Vec2(rotation2) * extents2.x,
				up =  Vec2.MulByI(new Vec2(rotation2)) * extents2.y,
				inverseExtents = new Vec2(Fix.One/extents2.x, Fix.One/extents2.y)
		};
		RoundedRect rb1 = new RoundedRect() { box = b1, radius = radius};
		RoundedRect rb2 = new RoundedRect() { box = b2, radius = radius2};

		CollisionManifold manifold = new CollisionManifold();

		for(int i = 0; i < iterations; i++) {
			PhysTools.CollisionTest(rb1,rb2,ref manifold);

		}
	}

	
	/// <summary>
	/// Same setup, timing minkowski_rbox_rbox_looped; Update calls it.
	/// </summary>
	void testNewCollisionTest() {
		upVector2 = Vec2.NormalizedSafe(upVector2);
		
		
		Box b1 = new Box() {
			center = pos1,
			layer = 1,
			right = new Vec2(rotation) * extents1.x,
			up =  Vec2.MulByI(new Vec2(rotation)) * extents1.y,
			inverseExtents = new Vec2(Fix.One/extents1.x, Fix.One/extents1.y)
		};
		
		Box b2 = new Box() {
			center = pos2,
			layer = 1,
			right = new Vec2(rotation2) * extents2.x,
			up =  Vec2.MulByI(new Vec2(rotation2)) * extents2.y,
			inverseExtents = new Vec2(Fix.One/extents2.x, Fix.One/extents2.y)
		};
		RoundedRect rb1 = new RoundedRect() { box = b1, radius = radius};
		RoundedRect rb2 = new RoundedRect() { box = b2, radius = radius2};
		
		
		CollisionManifold manifold = new CollisionManifold();
		
		for(int i = 0; i < iterations; i++) {

			minkowski_rbox_rbox_looped(ref rb1,ref rb2,ref manifold);
		}
	}





	/// <summary>
	/// Same setup, timing the unrolled minkowski_rbox_rbox; LateUpdate calls it.
	/// </summary>
	void testNewUnrolledCollisionTest() {
		upVector2 = Vec2.NormalizedSafe(upVector2);
		
		
		Box b1 = new Box() {
			center = pos1,
			layer = 1,
			right = new Vec2(rotation) * extents1.x,
			up =  Vec2.MulByI(new Vec2(rotation)) * extents1.y,
			inverseExtents = new Vec2(Fix.One/extents1.x, Fix.One/extents1.y)
		};
		
		Box b2 = new Box() {
			center = pos2,
			layer = 1,
			right = new Vec2(rotation2) * extents2.x,
			up =  Vec2.MulByI(new Vec2(rotation2)) * extents2.y,
			inverseExtents = new Vec2(Fix.One/extents2.x, Fix.One/extents2.y)
		};
		RoundedRect rb1 = new RoundedRect() { box = b1, radius = radius};
		RoundedRect rb2 = new RoundedRect() { box = b2, radius = radius2};
		
		
		CollisionManifold manifold = new CollisionManifold();
		
		for(int i = 0; i < iterations; i++) {
			minkowski_rbox_rbox(ref rb1,ref rb2,ref manifold);
		}
	}



	/// <summary>
	/// Loop count for each benchmark call.
	/// </summary>
	public int iterations = 10000;

	
	/// <summary>
	/// Clearing this, for example in the inspector, arms one benchmark round: Update runs the
	/// looped test, and LateUpdate in the same frame runs the unrolled test and sets the flag back
	/// to true. It starts true, so nothing runs by default.
	/// </summary>
	public bool hasRunTest = true;
	// Update is called once per frame
	void Update () {
		// Runs only while the flag is clear, and LateUpdate sets it, so this fires once per round.
		if(!hasRunTest) {

			testNewCollisionTest();
		}

	}
	void LateUpdate() {
		if(!hasRunTest) {
			hasRunTest = true;
			testNewUnrolledCollisionTest();
		}
	}
}
