/*
 * Fixed-point 2D collision geometry and contact response for circles, axis-aligned boxes (AABB),
 * oriented boxes and rounded rectangles (a box grown by a radius). A Box is a centre plus
 * half-extent vectors right and up, with inverseExtents holding their reciprocal lengths, as the
 * AABB-to-Box conversions below build them. Each shape pair has a bool overlap test and, for most
 * pairs, a variant that fills a CollisionManifold with normal, penetration and contact point. Box
 * and rounded-rect pairs use separating-axis tests through MinMaxProjection and SATRR or SATobb,
 * then CollisionFace and ClipIncidentFace for the contact. ComputeBoundingBox gives broad-phase
 * AABBs, ResolveCollision turns a manifold into velocity impulses, and the positional-correction
 * methods return offsets that the caller applies.
 */
using BoplFixedMath;
public static class PhysTools {
    /// <summary>
    /// Degrees per radian (180 over pi); the next constant is its inverse. Both are plain floats,
    /// not Fix.
    /// </summary>
    public const float RadiansToDegrees = 57.295776f;

    public const float DegreesToRadians = 0.017453292f;

    /// <summary>
    /// Fraction of the slop-reduced penetration that PositionalCorrection removes per call;
    /// FullPositionalCorrection uses one instead.
    /// </summary>
    private static readonly BoplFixedMath.Fix posCorrectionStr = (BoplFixedMath.Fix)0.3f;

    /// <summary>
    /// Penetration depth tolerated by both positional corrections; depths at or below it produce
    /// zero offsets.
    /// </summary>
    private static readonly BoplFixedMath.Fix slop = (BoplFixedMath.Fix)0.01f;

    /// <summary>
    /// Computes the crossing of segment A with segment B. posB is made relative to posA, and v is
    /// that offset projected onto maskDir (dirB passed through Vec2.MulByI). When maskDir is a unit
    /// perpendicular of dirB, v is the same whichever way it points, and it is the perpendicular
    /// from A's start to line B. x = |v|²/(v·dirA) is then the distance along dirA to line B, and y
    /// is how far along dirB the meeting point lies. Both results come back in distAlongAB.
    /// </summary>
    public static bool LineToLineIntersection(Vec2 posA, Vec2 dirA, BoplFixedMath.Fix lengthA, Vec2 posB, Vec2 dirB, BoplFixedMath.Fix lengthB, out Vec2 distAlongAB) {
        posB -= posA;
        Vec2 maskDir = Vec2.MulByI(dirB);
        Vec2 v = Vec2.Dot(posB, maskDir) * maskDir;
        BoplFixedMath.Fix denominator = Vec2.Dot(v, dirA);
        // A zero denominator means dirA runs along line B or A starts on line B; there is no
        // single crossing, so the output is zero and the result is false.
        if (denominator == 0) {
            distAlongAB = Vec2.zero;
            return false;
        }
        BoplFixedMath.Fix x = Vec2.Dot(v, v) / denominator;
        // Example with unit directions: posA (0,0), dirA (1,0), posB (2,-1), dirB (0,1). v is
        // (2,0), the denominator is 2 and x = 4/2 = 2. y = ((2,0)-(2,-1))·(0,1) = 1, so the hit is
        // at (2,0), 1 unit along B.
        BoplFixedMath.Fix y = Vec2.Dot(dirA * x - posB, dirB);
        distAlongAB = new Vec2(x, y);
        // Both bounds are strict, so a crossing exactly at either segment's start or end point is
        // reported as no intersection. distAlongAB is still filled in.
        return x > 0 && x < lengthA && y > 0 && y < lengthB;
    }

    /// <summary>
    /// Compares squared distance against the squared radius sum, so no square root is needed. The
    /// test is strict, so exactly touching circles do not overlap: radii 1 and 2 with centres 3
    /// apart give 9 &lt; 9, which is false.
    /// </summary>
    public static bool CollisionTest(Circle c1, Circle c2) {
        BoplFixedMath.Fix totalRadius = c1.radius + c2.radius;
        totalRadius *= totalRadius;
        return Vec2.SqrMagnitude(c2.center - c1.center) < totalRadius;
    }

    /// <summary>
    /// Unlike the bool overload, this rejects only when the distance is greater, so exact touching
    /// returns true with zero penetration. Example: c1 at (0,0) and c2 at (1.5,0), both with radius
    /// 1. The distance is 1.5, the normal (1,0) points from c1 towards c2, the penetration is 0.5,
    /// and the contact is (1,0) on c1's surface.
    /// </summary>
    public static bool CollisionTest(Circle c1, Circle c2, ref CollisionManifold collisionInfo) {
        BoplFixedMath.Fix totalRadius = c1.radius + c2.radius;
        totalRadius *= totalRadius;
        Vec2 dir = c2.center - c1.center;
        BoplFixedMath.Fix sqrdDist = Vec2.SqrMagnitude(dir);
        if (sqrdDist > totalRadius) {
            return false;
        }
        BoplFixedMath.Fix dist = BoplFixedMath.Fix.Sqrt(sqrdDist);
        // With coincident centres the direction is undefined, so the fallback below avoids
        // dividing by zero. It uses a fixed +x normal, the full radius sum as depth and c1's
        // centre as contact.
        if (dist != BoplFixedMath.Fix.Zero) {
            collisionInfo.normal = dir / dist;
            collisionInfo.penetration = c1.radius + c2.radius - dist;
            collisionInfo.contactPoint = c1.center + collisionInfo.normal * c1.radius;
            return true;
        }
        collisionInfo.normal = Vec2.right;
        collisionInfo.penetration = c1.radius + c2.radius;
        collisionInfo.contactPoint = c1.center;
        return true;
    }

    public static bool CollisionTest(AABB r1, AABB r2) {
        // Strict on every side, so boxes that only share an edge or a corner do not overlap.
        return r1.max.x > r2.min.x && r1.min.x < r2.max.x && r1.max.y > r2.min.y && r1.min.y < r2.max.y;
    }

    /// <summary>
    /// Reuses the bool test, then compares centres and half-extents. The axis with the smaller
    /// overlap becomes the normal; its sign points from r1 towards r2, and a zero offset picks the
    /// negative direction. Example: r1 (0,0)-(2,2), r2 (1,1.5)-(3,3.5). The half-extents are (1,1)
    /// for both and midDiff is (1,1.5), so xOverlap is 1 and yOverlap is 0.5. The normal is (0,1)
    /// with penetration 0.5, and the contact is (1,1)+(1,1) = (2,2).
    /// </summary>
    public static bool CollisionTest(AABB r1, AABB r2, ref CollisionManifold collisionInfo) {
        if (!CollisionTest(r1, r2)) {
            return false;
        }
        Vec2 r1Extents = (r1.max - r1.min) * (BoplFixedMath.Fix)0.5f;
        Vec2 r2Extents = (r2.max - r2.min) * (BoplFixedMath.Fix)0.5f;
        Vec2 r1Center = r1.min + r1Extents;
        Vec2 midDiff = r2.min + r2Extents - r1Center;
        BoplFixedMath.Fix xOverlap = r1Extents.x + r2Extents.x - BoplFixedMath.Fix.Abs(midDiff.x);
        BoplFixedMath.Fix yOverlap = r1Extents.y + r2Extents.y - BoplFixedMath.Fix.Abs(midDiff.y);
        // Equal overlaps fall to the y branch.
        if (xOverlap < yOverlap) {
            collisionInfo.normal = new Vec2(midDiff.x > (BoplFixedMath.Fix)0 ? BoplFixedMath.Fix.One : ((BoplFixedMath.Fix)(-1)), (BoplFixedMath.Fix)0);
            collisionInfo.penetration = xOverlap;
        } else {
            collisionInfo.normal = new Vec2((BoplFixedMath.Fix)0, midDiff.y > (BoplFixedMath.Fix)0 ? BoplFixedMath.Fix.One : ((BoplFixedMath.Fix)(-1)));
            collisionInfo.penetration = yOverlap;
        }
        // Scaling r1's half-extents by the signs of the centre offset selects r1's corner on r2's
        // side; that corner becomes the contact point.
        r1Extents.x *= BoplFixedMath.Fix.Sign(midDiff.x);
        r1Extents.y *= BoplFixedMath.Fix.Sign(midDiff.y);
        collisionInfo.contactPoint = r1Center + r1Extents;
        return true;
    }

    /// <summary>
    /// A box is treated as a rounded rectangle of radius zero, so both box-versus-rounded-rect
    /// overloads reuse the rounded-rect separating-axis test.
    /// </summary>
    public static bool CollisionTest(Box b1, RoundedRect r2, ref CollisionManifold collisionManifold) {
        return CollisionTest(new RoundedRect {
            box = b1,
            radius = BoplFixedMath.Fix.Zero
        }, r2, ref collisionManifold);
    }

    public static bool CollisionTest(Box b1, RoundedRect r2) {
        return CollisionTest(new RoundedRect {
            box = b1,
            radius = BoplFixedMath.Fix.Zero
        }, r2);
    }

    /// <summary>
    /// Rebuilds the AABB as a Box with world axes: right = (ex,0), up = (0,ey), and inverseExtents
    /// their reciprocal lengths. It then runs the box-versus-box separating-axis test.
    /// </summary>
    public static bool CollisionTest(AABB r, Box r2) {
        Vec2 extents = (r.max - r.min) * (BoplFixedMath.Fix)0.5;
        Vec2 center = r.min + extents;
        Vec2 inverseExtents = new Vec2(BoplFixedMath.Fix.One / extents.x, BoplFixedMath.Fix.One / extents.y);
        return CollisionTest(new Box {
            center = center,
            right = Vec2.right * extents.x,
            up = Vec2.up * extents.y,
            inverseExtents = inverseExtents
        }, r2);
    }

    /// <summary>
    /// Same AABB-to-Box conversion as above, wrapped as a zero-radius rounded rectangle so the
    /// rounded-rect manifold test does the work.
    /// </summary>
    public static bool CollisionTest(AABB r, RoundedRect r2, ref CollisionManifold collisionManifold) {
        Vec2 extents = (r.max - r.min) * (BoplFixedMath.Fix)0.5;
        Vec2 center = r.min + extents;
        Vec2 inverseExtents = new Vec2(BoplFixedMath.Fix.One / extents.x, BoplFixedMath.Fix.One / extents.y);
        return CollisionTest(new RoundedRect {
            box = new Box {
                center = center,
                right = Vec2.right * extents.x,
                up = Vec2.up * extents.y,
                inverseExtents = inverseExtents
            },
            radius = BoplFixedMath.Fix.Zero
        }, r2, ref collisionManifold);
    }

    /// <summary>
    /// Separating-axis test between two rounded rectangles. Each body is projected onto r1's two
    /// axes and r2's two axes, and every interval is widened by its radius. A gap on any axis
    /// returns false at once. SATRR tracks the shallowest overlap and its direction, oriented from
    /// r1 towards r2. A fifth axis, through the closest pair of face endpoints, covers rounded
    /// corners. The manifold takes that depth and normal, with a contact point clipped from the two
    /// facing edges.
    /// </summary>
    public static bool CollisionTest(RoundedRect r1, RoundedRect r2, ref CollisionManifold collisionManifold) {
        Vec2 r1Tr = r1.box.center + r1.box.right + r1.box.up;
        Vec2 r1Br = r1.box.center + r1.box.right - r1.box.up;
        Vec2 r1Tl = r1.box.center - r1.box.right + r1.box.up;
        Vec2 r1Bl = r1.box.center - r1.box.right - r1.box.up;
        Vec2 r2Tr = r2.box.center + r2.box.right + r2.box.up;
        Vec2 r2Br = r2.box.center + r2.box.right - r2.box.up;
        Vec2 r2Tl = r2.box.center - r2.box.right + r2.box.up;
        Vec2 r2Bl = r2.box.center - r2.box.right - r2.box.up;
        // right times its reciprocal length is a unit axis, so projections and overlaps are
        // already in world units. That is why SATRR, unlike SATobb, does no rescaling.
        Vec2 dir = r1.box.right * r1.box.inverseExtents.x;
        BoplFixedMath.Fix minPen = BoplFixedMath.Fix.MaxValue;
        Vec2 minDir = dir;
        // Along r1's own right axis, Tr and Tl differ by 2*right and cover r1's whole extent (Br
        // and Bl project onto the same two values), so two corners are enough. r2 needs all four.
        Vec2 minMax = MinMaxProjection(r1Tr, r1Tl, dir);
        Vec2 minMax2 = MinMaxProjection(r2Tr, r2Br, r2Tl, r2Bl, dir);
        // A rounded rectangle is its box swept by a circle, so along any unit axis its interval is
        // the box interval grown by the radius at each end.
        minMax.x -= r1.radius;
        minMax.y += r1.radius;
        minMax2.x -= r2.radius;
        minMax2.y += r2.radius;
        // SATRR returns true when this axis shows a gap, so the shapes are apart and the remaining
        // axes are skipped. Otherwise minPen and minDir keep the smallest overlap seen so far.
        if (SATRR(minMax, minMax2, dir, ref minPen, ref minDir)) {
            return false;
        }
        Vec2 dir2 = r1.box.up * r1.box.inverseExtents.y;
        Vec2 minMax3 = MinMaxProjection(r1Tr, r1Br, dir2);
        Vec2 minMax4 = MinMaxProjection(r2Tr, r2Br, r2Tl, r2Bl, dir2);
        minMax3.x -= r1.radius;
        minMax3.y += r1.radius;
        minMax4.x -= r2.radius;
        minMax4.y += r2.radius;
        if (SATRR(minMax3, minMax4, dir2, ref minPen, ref minDir)) {
            return false;
        }
        Vec2 dir3 = r2.box.right * r2.box.inverseExtents.x;
        Vec2 minMax5 = MinMaxProjection(r1Tr, r1Br, r1Tl, r1Bl, dir3);
        Vec2 minMax6 = MinMaxProjection(r2Tr, r2Tl, dir3);
        minMax5.x -= r1.radius;
        minMax5.y += r1.radius;
        minMax6.x -= r2.radius;
        minMax6.y += r2.radius;
        if (SATRR(minMax5, minMax6, dir3, ref minPen, ref minDir)) {
            return false;
        }
        Vec2 dir4 = r2.box.up * r2.box.inverseExtents.y;
        Vec2 minMax7 = MinMaxProjection(r1Tr, r1Br, r1Tl, r1Bl, dir4);
        Vec2 minMax8 = MinMaxProjection(r2Tr, r2Br, dir4);
        minMax7.x -= r1.radius;
        minMax7.y += r1.radius;
        minMax8.x -= r2.radius;
        minMax8.y += r2.radius;
        if (SATRR(minMax7, minMax8, dir4, ref minPen, ref minDir)) {
            return false;
        }
        // The four face axes can all overlap while two rounded corners are still apart. The faces
        // each body turns towards the other are found, and the direction between their closest
        // endpoints is tested as a fifth axis.
        BoplFixedMath.Fix minCollDist = BoplFixedMath.Fix.MaxValue;
        Vec2 separationDist = Vec2.zero;
        // r1's face is chosen towards minDir and r2's towards -minDir, since minDir points from r1
        // to r2. The face normals are kept to pick the reference face later.
        Vec2Pair r1Face = CollisionFace(r1Tr, r1Br, r1Tl, r1Bl, minDir, r1.box.inverseExtents, out Vec2 r1FaceNormal);
        Vec2Pair r2Face = CollisionFace(r2Tr, r2Br, r2Tl, r2Bl, -minDir, r2.box.inverseExtents, out Vec2 r2FaceNormal);
        // Of the four endpoint pairings, the one with the smallest squared distance is kept; a tie
        // keeps the earlier pairing. dist points from r2's endpoint to r1's.
        Vec2 dist = r1Face.a - r2Face.a;
        BoplFixedMath.Fix d = Vec2.SqrMagnitude(dist);
        if (d < minCollDist) {
            separationDist = dist;
            minCollDist = d;
        }
        dist = r1Face.a - r2Face.b;
        d = Vec2.SqrMagnitude(dist);
        if (d < minCollDist) {
            separationDist = dist;
            minCollDist = d;
        }
        dist = r1Face.b - r2Face.b;
        d = Vec2.SqrMagnitude(dist);
        if (d < minCollDist) {
            separationDist = dist;
            minCollDist = d;
        }
        dist = r1Face.b - r2Face.a;
        d = Vec2.SqrMagnitude(dist);
        if (d < minCollDist) {
            separationDist = dist;
            minCollDist = d;
        }
        // Normalising the closest-endpoint offset gives the corner-to-corner axis. It goes through
        // SATRR like the face axes, so it can still reject the pair or replace minPen and minDir.
        Vec2 projectionDir = separationDist / BoplFixedMath.Fix.Sqrt(minCollDist);
        Vec2 r1Proj = MinMaxProjection(r1Tr, r1Br, r1Tl, r1Bl, projectionDir);
        Vec2 r2Proj = MinMaxProjection(r2Tr, r2Br, r2Tl, r2Bl, projectionDir);
        r1Proj.x -= r1.radius;
        r1Proj.y += r1.radius;
        r2Proj.x -= r2.radius;
        r2Proj.y += r2.radius;
        if (SATRR(r1Proj, r2Proj, projectionDir, ref minPen, ref minDir)) {
            return false;
        }
        // Depth and normal come from whichever of the five axes overlapped least.
        collisionManifold.penetration = minPen;
        collisionManifold.normal = minDir;
        // Moving each face outward by its radius places the edges on the rounded surfaces: r1
        // towards r2 along minDir, and r2 back along -minDir.
        r1Face.a += minDir * r1.radius;
        r1Face.b += minDir * r1.radius;
        r2Face.a -= minDir * r2.radius;
        r2Face.b -= minDir * r2.radius;
        // The face whose normal lines up better with minDir (by absolute dot) is the reference; a
        // tie makes r2's face the reference. The other face is clipped to it. The last argument
        // points from the incident body into the reference body, so the clipped endpoint reaching
        // deepest becomes the contact.
        if (BoplFixedMath.Fix.Abs(Vec2.Dot(r1FaceNormal, minDir)) > BoplFixedMath.Fix.Abs(Vec2.Dot(r2FaceNormal, minDir))) {
            collisionManifold.contactPoint = ClipIncidentFace(r1Face, r2Face, r1FaceNormal, -minDir);
        } else {
            collisionManifold.contactPoint = ClipIncidentFace(r2Face, r1Face, r2FaceNormal, minDir);
        }
        return true;
    }

    /// <summary>
    /// The same five-axis rounded-rect test as the manifold overload, but it returns only whether
    /// every axis overlaps. No contact is built and the face normals are discarded.
    /// </summary>
    public static bool CollisionTest(RoundedRect r1, RoundedRect r2) {
        Vec2 r1Tr = r1.box.center + r1.box.right + r1.box.up;
        Vec2 r1Br = r1.box.center + r1.box.right - r1.box.up;
        Vec2 r1Tl = r1.box.center - r1.box.right + r1.box.up;
        Vec2 r1Bl = r1.box.center - r1.box.right - r1.box.up;
        Vec2 r2Tr = r2.box.center + r2.box.right + r2.box.up;
        Vec2 r2Br = r2.box.center + r2.box.right - r2.box.up;
        Vec2 r2Tl = r2.box.center - r2.box.right + r2.box.up;
        Vec2 r2Bl = r2.box.center - r2.box.right - r2.box.up;
        Vec2 dir = r1.box.right * r1.box.inverseExtents.x;
        BoplFixedMath.Fix minPen = BoplFixedMath.Fix.MaxValue;
        Vec2 minDir = dir;
        Vec2 minMax = MinMaxProjection(r1Tr, r1Tl, dir);
        Vec2 minMax2 = MinMaxProjection(r2Tr, r2Br, r2Tl, r2Bl, dir);
        minMax.x -= r1.radius;
        minMax.y += r1.radius;
        minMax2.x -= r2.radius;
        minMax2.y += r2.radius;
        if (SATRR(minMax, minMax2, dir, ref minPen, ref minDir)) {
            return false;
        }
        Vec2 dir2 = r1.box.up * r1.box.inverseExtents.y;
        Vec2 minMax3 = MinMaxProjection(r1Tr, r1Br, dir2);
        Vec2 minMax4 = MinMaxProjection(r2Tr, r2Br, r2Tl, r2Bl, dir2);
        minMax3.x -= r1.radius;
        minMax3.y += r1.radius;
        minMax4.x -= r2.radius;
        minMax4.y += r2.radius;
        if (SATRR(minMax3, minMax4, dir2, ref minPen, ref minDir)) {
            return false;
        }
        Vec2 dir3 = r2.box.right * r2.box.inverseExtents.x;
        Vec2 minMax5 = MinMaxProjection(r1Tr, r1Br, r1Tl, r1Bl, dir3);
        Vec2 minMax6 = MinMaxProjection(r2Tr, r2Tl, dir3);
        minMax5.x -= r1.radius;
        minMax5.y += r1.radius;
        minMax6.x -= r2.radius;
        minMax6.y += r2.radius;
        if (SATRR(minMax5, minMax6, dir3, ref minPen, ref minDir)) {
            return false;
        }
        Vec2 dir4 = r2.box.up * r2.box.inverseExtents.y;
        Vec2 minMax7 = MinMaxProjection(r1Tr, r1Br, r1Tl, r1Bl, dir4);
        Vec2 minMax8 = MinMaxProjection(r2Tr, r2Br, dir4);
        minMax7.x -= r1.radius;
        minMax7.y += r1.radius;
        minMax8.x -= r2.radius;
        minMax8.y += r2.radius;
        if (SATRR(minMax7, minMax8, dir4, ref minPen, ref minDir)) {
            return false;
        }
        BoplFixedMath.Fix minCollDist = BoplFixedMath.Fix.MaxValue;
        Vec2 separationDist = Vec2.zero;
        Vec2Pair r1Face = CollisionFace(r1Tr, r1Br, r1Tl, r1Bl, minDir, r1.box.inverseExtents, out var _);
        Vec2Pair r2Face = CollisionFace(r2Tr, r2Br, r2Tl, r2Bl, -minDir, r2.box.inverseExtents, out var _);
        Vec2 dist = r1Face.a - r2Face.a;
        BoplFixedMath.Fix d = Vec2.SqrMagnitude(dist);
        if (d < minCollDist) {
            separationDist = dist;
            minCollDist = d;
        }
        dist = r1Face.a - r2Face.b;
        d = Vec2.SqrMagnitude(dist);
        if (d < minCollDist) {
            separationDist = dist;
            minCollDist = d;
        }
        dist = r1Face.b - r2Face.b;
        d = Vec2.SqrMagnitude(dist);
        if (d < minCollDist) {
            separationDist = dist;
            minCollDist = d;
        }
        dist = r1Face.b - r2Face.a;
        d = Vec2.SqrMagnitude(dist);
        if (d < minCollDist) {
            separationDist = dist;
            minCollDist = d;
        }
        Vec2 projectionDir = separationDist / BoplFixedMath.Fix.Sqrt(minCollDist);
        Vec2 r1Proj = MinMaxProjection(r1Tr, r1Br, r1Tl, r1Bl, projectionDir);
        Vec2 r2Proj = MinMaxProjection(r2Tr, r2Br, r2Tl, r2Bl, projectionDir);
        r1Proj.x -= r1.radius;
        r1Proj.y += r1.radius;
        r2Proj.x -= r2.radius;
        r2Proj.y += r2.radius;
        if (SATRR(r1Proj, r2Proj, projectionDir, ref minPen, ref minDir)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Overlap test on one axis for intervals stored as (min, max). penA is how far r1's max passes
    /// r2's min; penB is how far r2's max passes r1's min. A negative value means a gap and returns
    /// true; zero counts as touching. Example: (0,3) against (2,6) gives penA 1 and penB 6, so
    /// minPen becomes 1 and minDir becomes newDir.
    /// </summary>
    private static bool SATRR(Vec2 minMax1, Vec2 minMax2, Vec2 newDir, ref BoplFixedMath.Fix minPen, ref Vec2 minDir) {
        BoplFixedMath.Fix penA = minMax1.y - minMax2.x;
        BoplFixedMath.Fix penB = minMax2.y - minMax1.x;
        if (penA < BoplFixedMath.Fix.Zero || penB < BoplFixedMath.Fix.Zero) {
            return true;
        }
        // penA wins only if it is strictly below penB, so equal overlaps go to penB and store
        // -newDir. minDir always points the way r2 lies from r1 along this axis.
        if (penA < minPen && penA < penB) {
            minPen = penA;
            minDir = newDir;
        }
        if (penB < minPen) {
            minPen = penB;
            minDir = -newDir;
        }
        return false;
    }

    /// <summary>
    /// A circle's box is the square of side 2r centred on it. id, shape and layer are copied
    /// through for the broad phase.
    /// </summary>
    public static AABB ComputeBoundingBox(Circle c, int id) {
        AABB newCollider = new AABB {
            id = id,
            shape = Shape.Circle,
            layer = c.layer,
            min = c.center,
            max = c.center
        };
        newCollider.min.x -= c.radius;
        newCollider.min.y -= c.radius;
        newCollider.max.x += c.radius;
        newCollider.max.y += c.radius;
        return newCollider;
    }

    /// <summary>
    /// The world half-width of a rotated box is the sum of the absolute x parts of its right and up
    /// half-extent vectors, and the same holds for y. Example: right (1,1), up (-1,1), a square
    /// turned 45 degrees, gives extents (2,2).
    /// </summary>
    public static AABB ComputeBoundingBox(Box b, int id) {
        AABB newCollider = new AABB {
            id = id,
            shape = Shape.Box,
            layer = b.layer
        };
        BoplFixedMath.Fix upAbsX = BoplFixedMath.Fix.Abs(b.up.x);
        BoplFixedMath.Fix rightAbsX = BoplFixedMath.Fix.Abs(b.right.x);
        BoplFixedMath.Fix upAbsY = BoplFixedMath.Fix.Abs(b.up.y);
        BoplFixedMath.Fix rightAbsY = BoplFixedMath.Fix.Abs(b.right.y);
        Vec2 extents = new Vec2(rightAbsX + upAbsX, rightAbsY + upAbsY);
        newCollider.min = b.center - extents;
        newCollider.max = b.center + extents;
        return newCollider;
    }

    /// <summary>
    /// Same as the box bound, grown by the radius on every side.
    /// </summary>
    public static AABB ComputeBoundingBox(RoundedRect b, int id) {
        AABB newCollider = new AABB {
            id = id,
            shape = Shape.RoundedRect,
            layer = b.layer
        };
        BoplFixedMath.Fix upAbsX = BoplFixedMath.Fix.Abs(b.box.up.x);
        BoplFixedMath.Fix rightAbsX = BoplFixedMath.Fix.Abs(b.box.right.x);
        BoplFixedMath.Fix upAbsY = BoplFixedMath.Fix.Abs(b.box.up.y);
        BoplFixedMath.Fix rightAbsY = BoplFixedMath.Fix.Abs(b.box.right.y);
        Vec2 extents = new Vec2(rightAbsX + upAbsX + b.radius, rightAbsY + upAbsY + b.radius);
        newCollider.min = b.box.center - extents;
        newCollider.max = b.box.center + extents;
        return newCollider;
    }

    /// <summary>
    /// The id comes from the rope's own index and the layer from the argument. Only entries 1
    /// through segmentCount-2 are scanned, so the first and last segment points never widen the
    /// box.
    /// </summary>
    public static AABB ComputeBoundingBox(RopeBody ropeBody, int layer) {
        AABB newCollider = new AABB {
            id = ropeBody.indexInArray,
            shape = Shape.Rope,
            layer = layer
        };
        BoplFixedMath.Fix xMax = ropeBody.segment[1].x;
        BoplFixedMath.Fix xMin = ropeBody.segment[1].x;
        BoplFixedMath.Fix yMax = ropeBody.segment[1].y;
        BoplFixedMath.Fix yMin = ropeBody.segment[1].y;
        // When segmentCount is 3 or less this loop does not run, and the box collapses to the
        // point segment[1].
        for (int i = 2; i < ropeBody.segmentCount - 1; i++) {
            Vec2 segment = ropeBody.segment[i];
            xMax = ((segment.x > xMax) ? segment.x : xMax);
            yMax = ((segment.y > yMax) ? segment.y : yMax);
            xMin = ((segment.x < xMin) ? segment.x : xMin);
            yMin = ((segment.y < yMin) ? segment.y : yMin);
        }
        newCollider.max = new Vec2(xMax, yMax);
        newCollider.min = new Vec2(xMin, yMin);
        return newCollider;
    }

    /// <summary>
    /// Yes/no separating-axis test on the four box axes. The axes are not normalised, which does
    /// not change whether a gap exists, since both intervals scale alike. Equal interval ends count
    /// as overlap.
    /// </summary>
    public static bool CollisionTest(Box b1, Box b2) {
        Vec2 b1Tr = b1.center + b1.right + b1.up;
        Vec2 b1Br = b1.center + b1.right - b1.up;
        Vec2 b1Tl = b1.center - b1.right + b1.up;
        Vec2 b1Bl = b1.center - b1.right - b1.up;
        Vec2 b2Tr = b2.center + b2.right + b2.up;
        Vec2 b2Br = b2.center + b2.right - b2.up;
        Vec2 b2Tl = b2.center - b2.right + b2.up;
        Vec2 b2Bl = b2.center - b2.right - b2.up;
        // Along b1's own right axis, Tr and Tl cover b1's whole extent, so two corners suffice.
        // The same shortcut is used for b2 on its own axes further down.
        Vec2 dir = b1.right;
        Vec2 minMax = MinMaxProjection(b1Tr, b1Tl, dir);
        Vec2 minMax2 = MinMaxProjection(b2Tr, b2Br, b2Tl, b2Bl, dir);
        if (minMax2.x > minMax.y || minMax.x > minMax2.y) {
            return false;
        }
        Vec2 dir2 = b1.up;
        Vec2 minMax3 = MinMaxProjection(b1Tr, b1Br, dir2);
        Vec2 minMax4 = MinMaxProjection(b2Tr, b2Br, b2Tl, b2Bl, dir2);
        if (minMax4.x > minMax3.y || minMax3.x > minMax4.y) {
            return false;
        }
        Vec2 dir3 = b2.right;
        Vec2 minMax5 = MinMaxProjection(b1Tr, b1Br, b1Tl, b1Bl, dir3);
        Vec2 minMax6 = MinMaxProjection(b2Tr, b2Tl, dir3);
        if (minMax6.x > minMax5.y || minMax5.x > minMax6.y) {
            return false;
        }
        Vec2 dir4 = b2.up;
        Vec2 minMax7 = MinMaxProjection(b1Tr, b1Br, b1Tl, b1Bl, dir4);
        Vec2 minMax8 = MinMaxProjection(b2Tr, b2Br, dir4);
        if (minMax8.x > minMax7.y || minMax7.x > minMax8.y) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same four-axis test as the bool overload. Because the axes are the unnormalised half-extent
    /// vectors, SATobb multiplies each overlap and axis by the reciprocal length to get world depth
    /// and a unit normal. The normal points from b1 towards b2. The contact comes from the facing
    /// edges, as in the rounded-rect test but without a fifth axis.
    /// </summary>
    public static bool CollisionTest(Box b1, Box b2, ref CollisionManifold collisionInfo) {
        Vec2 b1Tr = b1.center + b1.right + b1.up;
        Vec2 b1Br = b1.center + b1.right - b1.up;
        Vec2 b1Tl = b1.center - b1.right + b1.up;
        Vec2 b1Bl = b1.center - b1.right - b1.up;
        Vec2 b2Tr = b2.center + b2.right + b2.up;
        Vec2 b2Br = b2.center + b2.right - b2.up;
        Vec2 b2Tl = b2.center - b2.right + b2.up;
        Vec2 b2Bl = b2.center - b2.right - b2.up;
        Vec2 dir = b1.right;
        BoplFixedMath.Fix minPen = BoplFixedMath.Fix.MaxValue;
        Vec2 minDir = dir;
        Vec2 minMax = MinMaxProjection(b1Tr, b1Tl, dir);
        Vec2 minMax2 = MinMaxProjection(b2Tr, b2Br, b2Tl, b2Bl, dir);
        if (SATobb(minMax, minMax2, dir, ref minPen, ref minDir, b1.inverseExtents.x)) {
            return false;
        }
        Vec2 dir2 = b1.up;
        Vec2 minMax3 = MinMaxProjection(b1Tr, b1Br, dir2);
        Vec2 minMax4 = MinMaxProjection(b2Tr, b2Br, b2Tl, b2Bl, dir2);
        if (SATobb(minMax3, minMax4, dir2, ref minPen, ref minDir, b1.inverseExtents.y)) {
            return false;
        }
        Vec2 dir3 = b2.right;
        Vec2 minMax5 = MinMaxProjection(b1Tr, b1Br, b1Tl, b1Bl, dir3);
        Vec2 minMax6 = MinMaxProjection(b2Tr, b2Tl, dir3);
        if (SATobb(minMax5, minMax6, dir3, ref minPen, ref minDir, b2.inverseExtents.x)) {
            return false;
        }
        Vec2 dir4 = b2.up;
        Vec2 minMax7 = MinMaxProjection(b1Tr, b1Br, b1Tl, b1Bl, dir4);
        Vec2 minMax8 = MinMaxProjection(b2Tr, b2Br, dir4);
        if (SATobb(minMax7, minMax8, dir4, ref minPen, ref minDir, b2.inverseExtents.y)) {
            return false;
        }
        collisionInfo.normal = minDir;
        collisionInfo.penetration = BoplFixedMath.Fix.Abs(minPen);
        // Each box's face towards the other is found. The face more aligned with the normal
        // becomes the reference, and the other is clipped against it; a tie makes b2's face the
        // reference.
        Vec2Pair b1Face = CollisionFace(b1Tr, b1Br, b1Tl, b1Bl, minDir, b1.inverseExtents, out Vec2 b1FaceNormal);
        Vec2Pair b2Face = CollisionFace(b2Tr, b2Br, b2Tl, b2Bl, -minDir, b2.inverseExtents, out Vec2 b2FaceNormal);
        if (BoplFixedMath.Fix.Abs(Vec2.Dot(b1FaceNormal, minDir)) > BoplFixedMath.Fix.Abs(Vec2.Dot(b2FaceNormal, minDir))) {
            collisionInfo.contactPoint = ClipIncidentFace(b1Face, b2Face, b1FaceNormal, -minDir);
        } else {
            collisionInfo.contactPoint = ClipIncidentFace(b2Face, b1Face, b2FaceNormal, minDir);
        }
        return true;
    }

    /// <summary>
    /// Clamps both incident endpoints into the span of the reference face along
    /// negativeReferenceNormal (the reference normal passed through Vec2.MulByNegI). It then
    /// returns the clamped endpoint furthest along penetrationNormal, which callers point into the
    /// reference body.
    /// </summary>
    private static Vec2 ClipIncidentFace(Vec2Pair referenceFace, Vec2Pair incidentFace, Vec2 referenceNormal, Vec2 penetrationNormal) {
        Vec2 negativeReferenceNormal = Vec2.MulByNegI(referenceNormal);
        BoplFixedMath.Fix incident1project = Vec2.Dot(negativeReferenceNormal, incidentFace.a);
        BoplFixedMath.Fix incident2project = Vec2.Dot(negativeReferenceNormal, incidentFace.b);
        BoplFixedMath.Fix secondProject = Vec2.Dot(negativeReferenceNormal, referenceFace.a);
        BoplFixedMath.Fix referenceAEndProject = Vec2.Dot(negativeReferenceNormal, referenceFace.b);
        // The lower bound is taken from referenceFace.a and the upper bound from referenceFace.b.
        // Each endpoint is moved back along the direction by its overshoot; with a unit direction,
        // this lands its projection exactly on the bound.
        if (incident1project < secondProject) {
            incidentFace.a += (secondProject - incident1project) * negativeReferenceNormal;
        } else if (incident1project > referenceAEndProject) {
            incidentFace.a -= (incident1project - referenceAEndProject) * negativeReferenceNormal;
        }
        if (incident2project < secondProject) {
            incidentFace.b += (secondProject - incident2project) * negativeReferenceNormal;
        } else if (incident2project > referenceAEndProject) {
            incidentFace.b -= (incident2project - referenceAEndProject) * negativeReferenceNormal;
        }
        BoplFixedMath.Fix incidentAProject = Vec2.Dot(penetrationNormal, incidentFace.a);
        BoplFixedMath.Fix incidentBProject = Vec2.Dot(penetrationNormal, incidentFace.b);
        // When the two projections are equal, endpoint b is returned.
        if (incidentAProject > incidentBProject) {
            return incidentFace.a;
        }
        return incidentFace.b;
    }

    /// <summary>
    /// Picks the box edge facing along p and returns its two corners and its normal. First it finds
    /// the corner with the largest projection onto p; ties go in the order tr, br, tl, bl. Of the
    /// two edges meeting at that corner, it keeps the one whose normal has the larger absolute dot
    /// with p.
    /// </summary>
    private static Vec2Pair CollisionFace(Vec2 tr, Vec2 br, Vec2 tl, Vec2 bl, Vec2 p, Vec2 inverseExtents, out Vec2 bestFaceNormal) {
        // Each edge spans twice a half-extent, so an edge vector times half the reciprocal
        // half-extent has unit length.
        inverseExtents *= (BoplFixedMath.Fix)0.5f;
        Vec4 projections = new Vec4 {
            x = Vec2.Dot(p, tr),
            y = Vec2.Dot(p, br),
            z = Vec2.Dot(p, tl),
            w = Vec2.Dot(p, bl)
        };
        if (projections.x >= projections.y && projections.x >= projections.z && projections.x >= projections.w) {
            Vec2 facingDirY = Vec2.MulByI(br - tr) * inverseExtents.y;
            Vec2 facingDirX = Vec2.MulByI(tr - tl) * inverseExtents.x;
            // A tie in absolute alignment picks the second edge listed, here the one joining tl
            // and tr.
            if (BoplFixedMath.Fix.Abs(Vec2.Dot(facingDirY, p)) > BoplFixedMath.Fix.Abs(Vec2.Dot(facingDirX, p))) {
                bestFaceNormal = facingDirY;
                return new Vec2Pair(tr, br);
            }
            bestFaceNormal = facingDirX;
            return new Vec2Pair(tl, tr);
        }
        if (projections.y >= projections.x && projections.y >= projections.z && projections.y >= projections.w) {
            Vec2 facingDirY2 = Vec2.MulByI(br - tr) * inverseExtents.y;
            Vec2 facingDirX2 = Vec2.MulByI(bl - br) * inverseExtents.x;
            if (BoplFixedMath.Fix.Abs(Vec2.Dot(facingDirY2, p)) > BoplFixedMath.Fix.Abs(Vec2.Dot(facingDirX2, p))) {
                bestFaceNormal = facingDirY2;
                return new Vec2Pair(tr, br);
            }
            bestFaceNormal = facingDirX2;
            return new Vec2Pair(br, bl);
        }
        if (projections.z >= projections.x && projections.z >= projections.y && projections.z >= projections.w) {
            Vec2 facingDirY3 = Vec2.MulByI(tl - bl) * inverseExtents.y;
            Vec2 facingDirX3 = Vec2.MulByI(tr - tl) * inverseExtents.x;
            if (BoplFixedMath.Fix.Abs(Vec2.Dot(facingDirY3, p)) > BoplFixedMath.Fix.Abs(Vec2.Dot(facingDirX3, p))) {
                bestFaceNormal = facingDirY3;
                return new Vec2Pair(bl, tl);
            }
            bestFaceNormal = facingDirX3;
            return new Vec2Pair(tl, tr);
        }
        Vec2 facingDirY4 = Vec2.MulByI(tl - bl) * inverseExtents.y;
        Vec2 facingDirX4 = Vec2.MulByI(bl - br) * inverseExtents.x;
        if (BoplFixedMath.Fix.Abs(Vec2.Dot(facingDirY4, p)) > BoplFixedMath.Fix.Abs(Vec2.Dot(facingDirX4, p))) {
            bestFaceNormal = facingDirY4;
            return new Vec2Pair(bl, tl);
        }
        bestFaceNormal = facingDirX4;
        return new Vec2Pair(br, bl);
    }

    /// <summary>
    /// Box-axis version of SATRR for unnormalised axes. Overlaps are measured in units of the axis
    /// length, so they are multiplied by invDirMag to become world distances, and the stored
    /// direction is normalised the same way.
    /// </summary>
    private static bool SATobb(Vec2 minMax1, Vec2 minMax2, Vec2 newDir, ref BoplFixedMath.Fix minPen, ref Vec2 minDir, BoplFixedMath.Fix invDirMag) {
        BoplFixedMath.Fix pen = minMax1.y - minMax2.x;
        BoplFixedMath.Fix penB = minMax2.y - minMax1.x;
        if (pen < BoplFixedMath.Fix.Zero || penB < BoplFixedMath.Fix.Zero) {
            return true;
        }
        // Example: axis right = (2,0) with invDirMag 0.5. A dot-product overlap of 4 becomes 2
        // world units, and the stored normal becomes (1,0).
        pen *= invDirMag;
        penB *= invDirMag;
        // Unlike SATRR, penA is stored first without comparing it to penB. penB then replaces it
        // only when strictly smaller, so a tie keeps newDir.
        if (pen < minPen) {
            minPen = pen;
            minDir = newDir * invDirMag;
        }
        if (penB < minPen) {
            minPen = penB;
            minDir = -newDir * invDirMag;
        }
        return false;
    }

    /// <summary>
    /// Treats the circle against the bare box with the circle grown by the rounded radius, which is
    /// equivalent. It finds the closest point on each of the four edges to the circle centre. If
    /// the centre lies inside the box, the pair always collides and is pushed out through the
    /// nearest edge. Otherwise it collides when that nearest edge point is within the grown radius.
    /// </summary>
    public static bool CollisionTest(Circle c, RoundedRect rb, ref CollisionManifold collisionManifold) {
        Box b1 = rb.box;
        // c is a copy, so growing its radius here does not affect the caller.
        c.radius += rb.radius;
        Vec2 b1Tr = b1.center + b1.right + b1.up;
        Vec2 b1Br = b1.center + b1.right - b1.up;
        Vec2 b1Tl = b1.center - b1.right + b1.up;
        _ = b1.center - b1.right - b1.up;
        // p1 is the closest point on the right edge (Br to Tr) and p2 the closest on the top edge
        // (Tl to Tr). Half the reciprocal extent is the reciprocal edge length, because each edge
        // spans two half-extents.
        Vec2 p1 = ClosestPointOnLine(b1Br, b1Tr, c.center, (BoplFixedMath.Fix)0.5 * b1.inverseExtents.y);
        Vec2 p2 = ClosestPointOnLine(b1Tl, b1Tr, c.center, (BoplFixedMath.Fix)0.5 * b1.inverseExtents.x);
        // Opposite edges are parallel copies, so moving p1 by two half-widths lands on the left
        // edge at the same height. Likewise p2 moved by two half-heights lands on the bottom edge.
        Vec2 p3 = p1 - b1.right - b1.right;
        Vec2 p4 = p2 - b1.up - b1.up;
        Vec2 d1 = p1 - c.center;
        Vec2 d2 = p3 - c.center;
        Vec2 d3 = p2 - c.center;
        Vec2 d4 = p4 - c.center;
        BoplFixedMath.Fix dist1 = Vec2.SqrMagnitude(d1);
        BoplFixedMath.Fix dist2 = Vec2.SqrMagnitude(d2);
        BoplFixedMath.Fix dist3 = Vec2.SqrMagnitude(d3);
        BoplFixedMath.Fix dist4 = Vec2.SqrMagnitude(d4);
        Vec2 dist = d1;
        BoplFixedMath.Fix minDist = dist1;
        // Keeps the nearest of the four edge points; ties keep the earlier one in the order right,
        // left, top, bottom.
        if (dist2 < minDist) {
            minDist = dist2;
            dist = d2;
        }
        if (dist3 < minDist) {
            minDist = dist3;
            dist = d3;
        }
        if (dist4 < minDist) {
            minDist = dist4;
            dist = d4;
        }
        BoplFixedMath.Fix totalRadius = c.radius * c.radius;
        // When neither p1 nor p2 was clamped to a corner, the centre's projections fall inside
        // both spans, so the centre is inside the box. The depth is the distance to the nearest
        // edge plus the grown radius, and the normal runs from that edge point towards the centre.
        if (p1 != b1Tr && p1 != b1Br && p2 != b1Tl && p2 != b1Tr) {
            // A centre lying exactly on an edge gives a zero offset, so the direction from the box
            // centre to the circle centre is used instead.
            if (minDist == BoplFixedMath.Fix.Zero) {
                collisionManifold.penetration = c.radius;
                collisionManifold.normal = -Vec2.Normalized(rb.box.center - c.center);
                // c.radius minus rb.radius is the circle's own radius, so the contact point lies
                // on the unexpanded circle along the normal.
                collisionManifold.contactPoint = c.center + collisionManifold.normal * (c.radius - rb.radius);
                return true;
            }
            minDist = BoplFixedMath.Fix.Sqrt(minDist);
            collisionManifold.penetration = minDist + c.radius;
            collisionManifold.normal = -dist / minDist;
            collisionManifold.contactPoint = c.center + collisionManifold.normal * (c.radius - rb.radius);
            return true;
        }
        // Squared distance against the squared grown radius; exactly equal still counts, with zero
        // penetration.
        if (minDist > totalRadius) {
            return false;
        }
        if (minDist == BoplFixedMath.Fix.Zero) {
            collisionManifold.penetration = c.radius;
            collisionManifold.normal = Vec2.Normalized(rb.box.center - c.center);
            collisionManifold.contactPoint = c.center + collisionManifold.normal * (c.radius - rb.radius);
            return true;
        }
        minDist = BoplFixedMath.Fix.Sqrt(minDist);
        // Example: axis-aligned box at (0,0) with half-extents 1, rb.radius 0.5, circle at (2.2,0)
        // with radius 1, grown to 1.5. The nearest point is (1,0) on the right edge, at distance
        // 1.2. The penetration is 0.3, the normal is (-1,0) pointing from the circle towards the
        // box, and the contact is (1.2,0).
        collisionManifold.penetration = c.radius - minDist;
        collisionManifold.normal = dist / minDist;
        collisionManifold.contactPoint = c.center + collisionManifold.normal * (c.radius - rb.radius);
        return true;
    }

    /// <summary>
    /// Grows a copy of the circle by the rounded radius, then runs the plain circle-versus-box
    /// test.
    /// </summary>
    public static bool CollisionTest(Circle c, RoundedRect rb) {
        Box b = rb.box;
        c.radius += rb.radius;
        return CollisionTest(c, b);
    }

    /// <summary>
    /// Finds the nearest edge as in the rounded-rect version above. The normal here is always the
    /// negated unit axis of that edge, not the direction to the edge point, even when the circle is
    /// nearest a corner. Inside the box the depth is the edge distance plus the radius. Outside,
    /// the pair is rejected beyond the radius, and otherwise the depth is the radius minus the
    /// distance.
    /// </summary>
    public static bool CollisionTest(Circle c, Box b, ref CollisionManifold collisionManifold) {
        Vec2 b1Tr = b.center + b.right + b.up;
        Vec2 b1Br = b.center + b.right - b.up;
        Vec2 b1Tl = b.center - b.right + b.up;
        _ = b.center - b.right - b.up;
        Vec2 p1 = ClosestPointOnLine(b1Br, b1Tr, c.center, (BoplFixedMath.Fix)0.5 * b.inverseExtents.y);
        Vec2 p2 = ClosestPointOnLine(b1Tl, b1Tr, c.center, (BoplFixedMath.Fix)0.5 * b.inverseExtents.x);
        Vec2 p3 = p1 - b.right - b.right;
        Vec2 p4 = p2 - b.up - b.up;
        Vec2 d1 = p1 - c.center;
        Vec2 d2 = p3 - c.center;
        Vec2 d3 = p2 - c.center;
        Vec2 d4 = p4 - c.center;
        BoplFixedMath.Fix dist1 = Vec2.SqrMagnitude(d1);
        BoplFixedMath.Fix dist2 = Vec2.SqrMagnitude(d2);
        BoplFixedMath.Fix dist3 = Vec2.SqrMagnitude(d3);
        BoplFixedMath.Fix dist4 = Vec2.SqrMagnitude(d4);
        // Starts as the unit right axis. It becomes its negation if the left edge is nearer, then
        // the unit up or down axis if the top or bottom edge is nearer, so it always names the
        // nearest edge's outward axis.
        Vec2 dist = b.right * b.inverseExtents.x;
        BoplFixedMath.Fix minDist = dist1;
        if (dist2 < minDist) {
            minDist = dist2;
            dist = -dist;
        }
        if (dist3 < minDist) {
            minDist = dist3;
            dist = b.up * b.inverseExtents.y;
        }
        if (dist4 < minDist) {
            minDist = dist4;
            dist = -b.up * b.inverseExtents.y;
        }
        BoplFixedMath.Fix totalRadius = c.radius * c.radius;
        if (p1 != b1Tr && p1 != b1Br && p2 != b1Tl && p2 != b1Tr) {
            minDist = BoplFixedMath.Fix.Sqrt(minDist);
            collisionManifold.penetration = minDist + c.radius;
            collisionManifold.normal = -dist;
            collisionManifold.contactPoint = c.center + collisionManifold.normal * c.radius;
            return true;
        }
        if (minDist > totalRadius) {
            return false;
        }
        minDist = BoplFixedMath.Fix.Sqrt(minDist);
        collisionManifold.penetration = c.radius - minDist;
        collisionManifold.normal = -dist;
        collisionManifold.contactPoint = c.center + collisionManifold.normal * c.radius;
        return true;
    }

    /// <summary>
    /// Checks the edge distance first: it is a hit when the nearest edge point is strictly within
    /// the radius. Failing that, it is also a hit when neither closest point was clamped to a
    /// corner, meaning the centre lies inside the box.
    /// </summary>
    public static bool CollisionTest(Circle c, Box b) {
        Vec2 b1Tr = b.center + b.right + b.up;
        Vec2 b1Br = b.center + b.right - b.up;
        Vec2 b1Tl = b.center - b.right + b.up;
        _ = b.center - b.right - b.up;
        Vec2 p1 = ClosestPointOnLine(b1Br, b1Tr, c.center, (BoplFixedMath.Fix)0.5 * b.inverseExtents.y);
        Vec2 p3 = p1 - b.right - b.right;
        Vec2 p2 = ClosestPointOnLine(b1Tl, b1Tr, c.center, (BoplFixedMath.Fix)0.5 * b.inverseExtents.x);
        Vec2 p4 = p2 - b.up - b.up;
        Vec4 dists = default(Vec4);
        dists.x = Vec2.SqrMagnitude(p1 - c.center);
        dists.y = Vec2.SqrMagnitude(p3 - c.center);
        dists.z = Vec2.SqrMagnitude(p2 - c.center);
        dists.w = Vec2.SqrMagnitude(p4 - c.center);
        BoplFixedMath.Fix dist = dists.x;
        dist = ((dists.y < dist) ? dists.y : dist);
        dist = ((dists.z < dist) ? dists.z : dist);
        dist = ((dists.w < dist) ? dists.w : dist);
        if (dist < c.radius * c.radius) {
            return true;
        }
        if (p1 != b1Tr && p1 != b1Br && p2 != b1Tl && p2 != b1Tr) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Projects a, b and x onto the unnormalised segment direction and clamps x to the segment's
    /// end points. In between, it scales back by inverseLength twice to place x along the segment.
    /// inverseLength must be 1/|b-a|. Example: a (0,0), b (4,0), x (1,3), inverseLength 0.25. The
    /// projections are 0, 16 and 4, and the result is (0,0)+(1,0)*4*0.25 = (1,0).
    /// </summary>
    public static Vec2 ClosestPointOnLine(Vec2 a, Vec2 b, Vec2 x, BoplFixedMath.Fix inverseLength) {
        Vec2 line = b - a;
        BoplFixedMath.Fix minProject = Vec2.Dot(a, line);
        BoplFixedMath.Fix maxProject = Vec2.Dot(b, line);
        BoplFixedMath.Fix pointProject = Vec2.Dot(x, line);
        Vec2 p;
        if (pointProject > maxProject) {
            p = b;
        } else if (pointProject < minProject) {
            p = a;
        } else {
            line *= inverseLength;
            p = a + line * (pointProject - minProject) * inverseLength;
        }
        return p;
    }

    /// <summary>
    /// ClosestPointOnLine with x fixed at the origin, so the point's projection is zero. Here the
    /// last argument must be 1/|b-a|², because the unnormalised segment is scaled once. Example: a
    /// (-1,1), b (1,1), factor 0.25. The projections are -2 and 2, so the result is a +
    /// (2,0)*2*0.25 = (0,1).
    /// </summary>
    public static Vec2 ClosestPointOnLineToOrigin(Vec2 a, Vec2 b, BoplFixedMath.Fix inverseSqrdDist) {
        Vec2 line = b - a;
        BoplFixedMath.Fix minProject = Vec2.Dot(a, line);
        BoplFixedMath.Fix maxProject = Vec2.Dot(b, line);
        Vec2 p;
        if (BoplFixedMath.Fix.Zero > maxProject) {
            p = b;
        } else if (BoplFixedMath.Fix.Zero < minProject) {
            p = a;
        } else {
            p = a + line * -minProject * inverseSqrdDist;
        }
        return p;
    }

    /// <summary>
    /// Returns the two dot products ordered as (min, max) in x and y.
    /// </summary>
    private static Vec2 MinMaxProjection(Vec2 v, Vec2 u, Vec2 p) {
        BoplFixedMath.Fix projectU = Vec2.Dot(p, v);
        BoplFixedMath.Fix projectV = Vec2.Dot(p, u);
        if (projectV < projectU) {
            return new Vec2(projectV, projectU);
        }
        return new Vec2(projectU, projectV);
    }

    /// <summary>
    /// Four compare-swaps of a sorting network: (x,y), (z,w), (x,z), (y,w). Afterwards x holds the
    /// smallest and w the largest of the four corner projections. The middle two stay unordered,
    /// which is fine because only the extremes are returned.
    /// </summary>
    public static Vec2 MinMaxProjection(Vec2 tr, Vec2 br, Vec2 tl, Vec2 bl, Vec2 p) {
        Vec4 theseDots = new Vec4 {
            x = Vec2.Dot(p, tr),
            y = Vec2.Dot(p, br),
            z = Vec2.Dot(p, tl),
            w = Vec2.Dot(p, bl)
        };
        if (theseDots.x > theseDots.y) {
            BoplFixedMath.Fix valueToSwap = theseDots.x;
            theseDots.x = theseDots.y;
            theseDots.y = valueToSwap;
        }
        if (theseDots.z > theseDots.w) {
            BoplFixedMath.Fix valueToSwap2 = theseDots.z;
            theseDots.z = theseDots.w;
            theseDots.w = valueToSwap2;
        }
        if (theseDots.x > theseDots.z) {
            BoplFixedMath.Fix valueToSwap3 = theseDots.x;
            theseDots.x = theseDots.z;
            theseDots.z = valueToSwap3;
        }
        if (theseDots.y > theseDots.w) {
            BoplFixedMath.Fix valueToSwap4 = theseDots.y;
            theseDots.y = theseDots.w;
            theseDots.w = valueToSwap4;
        }
        return new Vec2(theseDots.x, theseDots.w);
    }

    /// <summary>
    /// v points from the circle centre to the box centre. Clamping it to the half-extents gives,
    /// relative to the box centre, the box point nearest the circle, so |v - v2| is the gap between
    /// them.
    /// </summary>
    public static bool CollisionTest(Circle c, AABB r) {
        Vec2 extents = (r.max - r.min) * (BoplFixedMath.Fix)0.5;
        Vec2 v = r.min + extents - c.center;
        Vec2 v2 = v;
        v2.x = ((v2.x > extents.x) ? extents.x : v2.x);
        v2.x = ((v2.x < -extents.x) ? (-extents.x) : v2.x);
        v2.y = ((v2.y > extents.y) ? extents.y : v2.y);
        v2.y = ((v2.y < -extents.y) ? (-extents.y) : v2.y);
        BoplFixedMath.Fix distance = Vec2.SqrMagnitude(v - v2);
        // An unchanged clamp means the circle centre is inside the box, or on its boundary, which
        // always counts as a hit.
        if (v == v2) {
            return true;
        }
        // Otherwise it is a hit only when the gap is strictly less than the radius.
        if (distance < c.radius * c.radius) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same clamping as the bool overload, but diff points from the box centre to the circle
    /// centre. If the centre is inside, the shape is pushed out through the nearer face. If it is
    /// outside, the clamped point gives the normal and depth.
    /// </summary>
    public static bool CollisionTest(Circle c, AABB r, ref CollisionManifold collisionInfo) {
        Vec2 extents = (r.max - r.min) * (BoplFixedMath.Fix)0.5;
        Vec2 center = r.min + extents;
        Vec2 diff = c.center - center;
        Vec2 clamped = diff;
        clamped.x = ((clamped.x > extents.x) ? extents.x : clamped.x);
        clamped.x = ((clamped.x < -extents.x) ? (-extents.x) : clamped.x);
        clamped.y = ((clamped.y > extents.y) ? extents.y : clamped.y);
        clamped.y = ((clamped.y < -extents.y) ? (-extents.y) : clamped.y);
        // Centre inside: the face with less room decides. The normal is the world axis on the
        // centre's side (a zero offset picks left or down), and the depth is that room plus the
        // radius. On equal room the y axis is used.
        if (clamped == diff) {
            BoplFixedMath.Fix yOverlap = extents.y - BoplFixedMath.Fix.Abs(diff.y);
            BoplFixedMath.Fix xOverlap = extents.x - BoplFixedMath.Fix.Abs(diff.x);
            if (xOverlap < yOverlap) {
                collisionInfo.normal = ((diff.x > BoplFixedMath.Fix.Zero) ? Vec2.right : Vec2.left);
                collisionInfo.penetration = xOverlap + c.radius;
            } else {
                collisionInfo.normal = ((diff.y > BoplFixedMath.Fix.Zero) ? Vec2.up : Vec2.down);
                collisionInfo.penetration = yOverlap + c.radius;
            }
            return true;
        }
        // dir runs from the circle centre to the nearest box point. Example: box (0,0)-(2,2),
        // circle at (3,1) with radius 1.5. diff is (2,0), clamped is (1,0) and dir is (-1,0),
        // giving distance 1, penetration 0.5 and normal (-1,0).
        Vec2 dir = clamped - diff;
        BoplFixedMath.Fix radius = c.radius;
        BoplFixedMath.Fix dist = Vec2.SqrMagnitude(dir);
        if (dist > radius * radius) {
            return false;
        }
        BoplFixedMath.Fix sqrDist = BoplFixedMath.Fix.Sqrt(dist);
        dir /= sqrDist;
        collisionInfo.normal = dir;
        collisionInfo.penetration = radius - sqrDist;
        return true;
    }

    /// <summary>
    /// Adds impulse times inverse mass to velocity, and the 2D cross of contactVector with impulse
    /// times inverse inertia to angular velocity. A composite part passes both changes to its
    /// parent's combinedBody instead of itself.
    /// </summary>
    public static void ApplyImpulseToBody(Vec2 Impulse, Vec2 contactVector, ref PhysicsBody body) {
        if (body.IsComposite()) {
            body.compositeParent.combinedBody.velocity = body.compositeParent.combinedBody.velocity + body.compositeParent.combinedBody.inverseMass * Impulse;
            body.compositeParent.combinedBody.angularVelocity = body.compositeParent.combinedBody.angularVelocity + body.compositeParent.combinedBody.inverseMomentOfInertia * Vec2.Cross(contactVector, Impulse);
        } else {
            body.velocity = body.velocity + body.inverseMass * Impulse;
            body.angularVelocity = body.angularVelocity + body.inverseMomentOfInertia * Vec2.Cross(contactVector, Impulse);
        }
    }

    /// <summary>
    /// Impulse response along the normal with restitution, followed by Coulomb friction along the
    /// tangent. It reads velocities, masses and material values from the combined body of any
    /// composite, together with that parent's position. The normal is taken to point from A towards
    /// B: A receives the negative impulse and B the positive one.
    /// </summary>
    public static void ResolveCollision(CollisionManifold collisionInfo, ref PhysicsBody bodyA, ref PhysicsBody bodyB, Vec2 posA, Vec2 posB) {
        PhysicsBody bodyA2 = bodyA;
        if (bodyA.IsComposite()) {
            bodyA2 = bodyA.compositeParent.combinedBody;
            posA = bodyA.compositeParent.position;
        }
        PhysicsBody bodyB2 = bodyB;
        if (bodyB.IsComposite()) {
            bodyB2 = bodyB.compositeParent.combinedBody;
            posB = bodyB.compositeParent.position;
        }
        // Editor-only Unity debug rays showing the penetration, then the normal impulse (cyan) and
        // friction (blue); they do not affect the physics.
        UnityEngine.Debug.DrawRay((UnityEngine.Vector3)posA, -(UnityEngine.Vector3)(collisionInfo.normal * collisionInfo.penetration), UnityEngine.Color.yellow);
        UnityEngine.Debug.DrawRay((UnityEngine.Vector3)posB, (UnityEngine.Vector3)(collisionInfo.normal * collisionInfo.penetration), UnityEngine.Color.red);
        // Lever arms are normalised to unit length, so rotational terms depend only on the
        // direction from each centre to the contact, not on its distance. NormalizedSafe handles a
        // contact at the centre.
        Vec2 rA = Vec2.NormalizedSafe(collisionInfo.contactPoint - posA);
        Vec2 rB = Vec2.NormalizedSafe(collisionInfo.contactPoint - posB);
        // Velocity of B's contact point minus A's, each being linear velocity plus the angular
        // term at its lever arm.
        Vec2 relativeVelocity = bodyB2.velocity - bodyA2.velocity;
        relativeVelocity += Vec2.CrossProduct2(bodyB2.angularVelocity, rB);
        relativeVelocity -= Vec2.CrossProduct2(bodyA2.angularVelocity, rA);
        BoplFixedMath.Fix velocityInNormalDir = Vec2.Dot(relativeVelocity, collisionInfo.normal);
        // A positive normal component means the bodies are already moving apart, so no impulse or
        // friction is applied.
        if (velocityInNormalDir > BoplFixedMath.Fix.Zero) {
            return;
        }
        // The restitution factor is 1 plus the larger bounciness. Zero bounciness therefore
        // cancels the approaching speed along the normal, and 1 reverses it in full.
        BoplFixedMath.Fix restitution = BoplFixedMath.Fix.One + ((bodyA2.bounciness > bodyB2.bounciness) ? bodyA2.bounciness : bodyB2.bounciness);
        BoplFixedMath.Fix raCrossN = Vec2.Cross(rA, collisionInfo.normal);
        raCrossN = raCrossN * raCrossN * bodyA2.inverseMomentOfInertia;
        BoplFixedMath.Fix rbCrossN = Vec2.Cross(rB, collisionInfo.normal);
        rbCrossN = rbCrossN * rbCrossN * bodyB2.inverseMomentOfInertia;
        // Reciprocal effective mass along the normal. Example: both inverse masses 1, no rotation,
        // approaching at -2, bounciness 0. The denominator is 0.5 and the scalar is 1*2*0.5 = 1.
        // The normal relative speed goes from -2 to 0.
        BoplFixedMath.Fix denominator = BoplFixedMath.Fix.One / (bodyA2.inverseMass + bodyB2.inverseMass + raCrossN + rbCrossN);
        BoplFixedMath.Fix momentumScalar = (0 - restitution) * velocityInNormalDir * denominator;
        Vec2 impulse = momentumScalar * collisionInfo.normal;
        UnityEngine.Debug.DrawRay((UnityEngine.Vector3)posA, -(UnityEngine.Vector3)impulse * 2f, UnityEngine.Color.cyan);
        UnityEngine.Debug.DrawRay((UnityEngine.Vector3)posB, (UnityEngine.Vector3)impulse * 2f, UnityEngine.Color.cyan);
        // A is pushed against the normal and B along it, each at its own lever arm.
        ApplyImpulseToBody(-impulse, rA, ref bodyA);
        ApplyImpulseToBody(impulse, rB, ref bodyB);
        // Relative velocity is read again so that friction acts on the motion left after the
        // normal impulse.
        relativeVelocity = bodyB2.velocity - bodyA2.velocity;
        relativeVelocity += Vec2.CrossProduct2(bodyB2.angularVelocity, rB);
        relativeVelocity -= Vec2.CrossProduct2(bodyA2.angularVelocity, rA);
        // The tangent is the normal turned a quarter turn, flipped to match the tangential slip.
        // Its negated dot with the relative velocity is reused, in the normal-speed variable, as
        // the friction target.
        Vec2 tangent = new Vec2(0 - collisionInfo.normal.y, collisionInfo.normal.x);
        tangent = (BoplFixedMath.Fix)BoplFixedMath.Fix.Sign(Vec2.Dot(tangent, relativeVelocity)) * tangent;
        velocityInNormalDir = 0 - Vec2.Dot(tangent, relativeVelocity);
        BoplFixedMath.Fix magnitude = velocityInNormalDir * denominator;
        BoplFixedMath.Fix friction = BoplFixedMath.Fix.Max(bodyA2.staticFriction, bodyB2.staticFriction);
        Vec2 frictionImpulse;
        // Coulomb rule using the larger friction values of the two bodies. If the impulse needed
        // to stop the slip is below the normal impulse times static friction, it is applied in
        // full. Otherwise the normal impulse times dynamic friction is applied against the slip.
        if (BoplFixedMath.Fix.Abs(magnitude) < momentumScalar * friction) {
            frictionImpulse = magnitude * tangent;
        } else {
            friction = BoplFixedMath.Fix.Max(bodyA2.dynamicFriction, bodyB2.dynamicFriction);
            frictionImpulse = -momentumScalar * tangent * friction;
        }
        UnityEngine.Debug.DrawRay((UnityEngine.Vector3)posA, -(UnityEngine.Vector3)frictionImpulse * 2f, UnityEngine.Color.blue);
        UnityEngine.Debug.DrawRay((UnityEngine.Vector3)posB, (UnityEngine.Vector3)frictionImpulse * 2f, UnityEngine.Color.blue);
        ApplyImpulseToBody(-frictionImpulse, rA, ref bodyA);
        ApplyImpulseToBody(frictionImpulse, rB, ref bodyB);
    }

    /// <summary>
    /// Returns separation offsets; it does not move anything. Depth beyond the slop, times
    /// posCorrectionStr, is split by inverse mass, so a body with zero inverse mass gets zero
    /// offset. Example: penetration 0.11, both inverse masses 1. penVal is 0.1 and correction is
    /// 0.05*0.3 = 0.015 along the normal, so A gets -0.015 and B +0.015.
    /// </summary>
    public static Vec2Pair PositionalCorrection(CollisionManifold collisionInfo, BoplFixedMath.Fix invMassA, BoplFixedMath.Fix invMassB) {
        BoplFixedMath.Fix penVal = collisionInfo.penetration - slop;
        penVal = ((penVal < BoplFixedMath.Fix.Zero) ? BoplFixedMath.Fix.Zero : penVal);
        Vec2 correction = penVal / (invMassA + invMassB) * posCorrectionStr * collisionInfo.normal;
        Vec2 a = -invMassA * correction;
        Vec2 b = invMassB * correction;
        return new Vec2Pair(a, b);
    }

    /// <summary>
    /// Same split as PositionalCorrection but with strength one, so the two offsets together remove
    /// the full depth beyond the slop. In the same example that is 0.05 each.
    /// </summary>
    public static Vec2Pair FullPositionalCorrection(CollisionManifold collisionInfo, BoplFixedMath.Fix invMassA, BoplFixedMath.Fix invMassB) {
        BoplFixedMath.Fix penVal = collisionInfo.penetration - slop;
        penVal = ((penVal < BoplFixedMath.Fix.Zero) ? BoplFixedMath.Fix.Zero : penVal);
        Vec2 correction = penVal / (invMassA + invMassB) * BoplFixedMath.Fix.One * collisionInfo.normal;
        Vec2 a = -invMassA * correction;
        Vec2 b = invMassB * correction;
        return new Vec2Pair(a, b);
    }

    /// <summary>
    /// Strict, so a point exactly on the circle is outside.
    /// </summary>
    public static bool OverlapPoint(Circle c, Vec2 point) {
        return Vec2.SqrMagnitude(c.center - point) < c.radius * c.radius;
    }

    /// <summary>
    /// Projects the point offset onto the unit box axes and divides by the half-extents, giving
    /// coordinates where the box spans -1 to 1 on each axis. Points on the boundary count as
    /// inside.
    /// </summary>
    public static bool OverlapPoint(Box b, Vec2 point) {
        Vec2 origin = b.center;
        Vec2 up = b.up * b.inverseExtents.y;
        Vec2 right = b.right * b.inverseExtents.x;
        BoplFixedMath.Fix distXToCenter = Vec2.Dot(origin - point, right) * b.inverseExtents.x;
        BoplFixedMath.Fix distYToCenter = Vec2.Dot(origin - point, up) * b.inverseExtents.y;
        return BoplFixedMath.Fix.Abs(distXToCenter) <= BoplFixedMath.Fix.One && BoplFixedMath.Fix.Abs(distYToCenter) <= BoplFixedMath.Fix.One;
    }

    /// <summary>
    /// Uses the same normalised coordinates as the box test, with the rounded margin expressed in
    /// those units as 1 + radius/half-extent. Example: half-extents (2,1) with radius 0.5 give
    /// limits 1.25 in x and 1.5 in y.
    /// </summary>
    public static bool OverlapPoint(RoundedRect rr, Vec2 point) {
        Vec2 origin = rr.box.center;
        Vec2 up = rr.box.up * rr.box.inverseExtents.y;
        Vec2 right = rr.box.right * rr.box.inverseExtents.x;
        BoplFixedMath.Fix yRadiusComponent = BoplFixedMath.Fix.One + rr.radius * rr.box.inverseExtents.y;
        BoplFixedMath.Fix xRadiusComponent = BoplFixedMath.Fix.One + rr.radius * rr.box.inverseExtents.x;
        BoplFixedMath.Fix distXToCenter = BoplFixedMath.Fix.Abs(Vec2.Dot(origin - point, right) * rr.box.inverseExtents.x);
        BoplFixedMath.Fix distYToCenter = BoplFixedMath.Fix.Abs(Vec2.Dot(origin - point, up) * rr.box.inverseExtents.y);
        bool xRectOverlap = distXToCenter <= xRadiusComponent && distYToCenter <= BoplFixedMath.Fix.One;
        bool yRectOverlap = distXToCenter <= BoplFixedMath.Fix.One && distYToCenter <= yRadiusComponent;
        // Outside the box grown by the radius on both axes, the point cannot be inside.
        if (!(distXToCenter <= xRadiusComponent) || !(distYToCenter <= yRadiusComponent)) {
            return false;
        }
        // Inside either cross arm (grown in one axis only) it is inside the rounded rectangle.
        // What remains is the four corner squares, where the rounding applies.
        if (yRectOverlap || xRectOverlap) {
            return true;
        }
        // In a corner square the point is inside only if strictly within the radius of that box
        // corner.
        Vec2 tr = origin + rr.box.right + rr.box.up;
        Vec2 br = origin + rr.box.right - rr.box.up;
        Vec2 tl = origin - rr.box.right + rr.box.up;
        Vec2 bl = origin - rr.box.right - rr.box.up;
        BoplFixedMath.Fix sqrRadius = rr.radius * rr.radius;
        return Vec2.SqrMagnitude(tr - point) < sqrRadius || Vec2.SqrMagnitude(br - point) < sqrRadius || Vec2.SqrMagnitude(tl - point) < sqrRadius || Vec2.SqrMagnitude(bl - point) < sqrRadius;
    }

    /// <summary>
    /// Unit direction from the circle centre to the point.
    /// </summary>
    public static Vec2 NormalAtPoint(Vec2 pos, Circle c) {
        return Vec2.NormalizedSafe(pos - c.center);
    }

    /// <summary>
    /// Extension method that finds this collider's shape data in the DetPhysics singleton by its
    /// physics parent's instanceId and returns the normal for that shape. Shapes other than circle,
    /// box and rounded rect get world up.
    /// </summary>
    public static Vec2 NormalAtPoint(this IPhysicsCollider icollider, Vec2 pos) {
        switch (icollider.shape) {
        case Shape.Circle:
            return NormalAtPoint(pos, DetPhysics.Get().circles.colliders[DetPhysics.Get().circles.ColliderIndex(icollider.GetPhysicsParent().instanceId)]);
        case Shape.Box:
            return NormalAtPoint(pos, DetPhysics.Get().boxes.colliders[DetPhysics.Get().boxes.ColliderIndex(icollider.GetPhysicsParent().instanceId)]);
        case Shape.RoundedRect:
            return NormalAtPoint(pos, DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(icollider.GetPhysicsParent().instanceId)]);
        default:
            return Vec2.up;
        }
    }

    /// <summary>
    /// Uses the normalised coordinates of the point and returns the unit axis of the face whose
    /// coordinate dominates. Top is checked first, so a point on an exact diagonal such as (1,1)
    /// gets up. A point at the centre matches no face and gets world up.
    /// </summary>
    public static Vec2 NormalAtPoint(Vec2 pos, Box b) {
        Vec2 origin = b.center;
        Vec2 up = b.up * b.inverseExtents.y;
        Vec2 right = b.right * b.inverseExtents.x;
        BoplFixedMath.Fix distXToCenter = (0 - Vec2.Dot(origin - pos, right)) * b.inverseExtents.x;
        BoplFixedMath.Fix distYToCenter = (0 - Vec2.Dot(origin - pos, up)) * b.inverseExtents.y;
        // Flooring the absolute values at 0.001 keeps the ratio tests below from dividing by zero
        // on the box's axis lines.
        BoplFixedMath.Fix xAbsDist = BoplFixedMath.Fix.Max(BoplFixedMath.Fix.Abs(distXToCenter), (BoplFixedMath.Fix)0.001f);
        BoplFixedMath.Fix yAbsDist = BoplFixedMath.Fix.Max(BoplFixedMath.Fix.Abs(distYToCenter), (BoplFixedMath.Fix)0.001f);
        bool sideright = distXToCenter / yAbsDist >= BoplFixedMath.Fix.One;
        bool sideleft = distXToCenter / yAbsDist <= -BoplFixedMath.Fix.One;
        bool sidedown = distYToCenter / xAbsDist <= -BoplFixedMath.Fix.One;
        if (distYToCenter / xAbsDist >= BoplFixedMath.Fix.One) {
            return up;
        }
        if (sideright) {
            return right;
        }
        if (sideleft) {
            return -right;
        }
        if (sidedown) {
            return -up;
        }
        return Vec2.up;
    }

    /// <summary>
    /// Uses the normalised coordinates. Within the vertical span it returns the box's right
    /// half-extent vector signed by Fix.Sign2; within the horizontal span it returns up the same
    /// way. Beyond both spans, it returns the unit direction from the matching box corner to the
    /// point.
    /// </summary>
    public static Vec2 NormalAtPoint(Vec2 pos, RoundedRect rr) {
        Vec2 origin = rr.box.center;
        Vec2 up = rr.box.up * rr.box.inverseExtents.y;
        Vec2 right = rr.box.right * rr.box.inverseExtents.x;
        _ = BoplFixedMath.Fix.One + rr.radius * rr.box.inverseExtents.y;
        _ = BoplFixedMath.Fix.One + rr.radius * rr.box.inverseExtents.x;
        BoplFixedMath.Fix distXToCenter = (0 - Vec2.Dot(origin - pos, right)) * rr.box.inverseExtents.x;
        BoplFixedMath.Fix distYToCenter = (0 - Vec2.Dot(origin - pos, up)) * rr.box.inverseExtents.y;
        BoplFixedMath.Fix xAbsDist = BoplFixedMath.Fix.Abs(distXToCenter);
        bool sideup = BoplFixedMath.Fix.Abs(distYToCenter) <= BoplFixedMath.Fix.One;
        bool sideright = xAbsDist <= BoplFixedMath.Fix.One;
        bool cornerRU = distXToCenter >= BoplFixedMath.Fix.One && distYToCenter >= BoplFixedMath.Fix.One;
        bool cornerRD = distXToCenter >= BoplFixedMath.Fix.One && distYToCenter <= -BoplFixedMath.Fix.One;
        bool cornerLU = distXToCenter <= -BoplFixedMath.Fix.One && distYToCenter >= BoplFixedMath.Fix.One;
        bool cornerLD = distXToCenter <= -BoplFixedMath.Fix.One && distYToCenter <= -BoplFixedMath.Fix.One;
        // The sideup test takes priority, so a point inside the box's span on both axes gets a
        // right-based result.
        if (sideup) {
            return rr.box.right * (BoplFixedMath.Fix)BoplFixedMath.Fix.Sign2(distXToCenter);
        }
        if (sideright) {
            return rr.box.up * (BoplFixedMath.Fix)BoplFixedMath.Fix.Sign2(distYToCenter);
        }
        if (cornerRU) {
            Vec2 tr = origin + rr.box.right + rr.box.up;
            return Vec2.NormalizedSafe(pos - tr);
        }
        if (cornerRD) {
            Vec2 br = origin + rr.box.right - rr.box.up;
            return Vec2.NormalizedSafe(pos - br);
        }
        if (cornerLU) {
            Vec2 tl = origin - rr.box.right + rr.box.up;
            return Vec2.NormalizedSafe(pos - tl);
        }
        if (cornerLD) {
            Vec2 bl = origin - rr.box.right - rr.box.up;
            return Vec2.NormalizedSafe(pos - bl);
        }
        return Vec2.up;
    }

    /// <summary>
    /// Support point of a box: the corner with the largest dot with dir, chosen from the signs of
    /// dir along right and along up. A zero dot counts as the positive side.
    /// </summary>
    public static Vec2 SupportFun_box(Box b, Vec2 dir) {
        BoplFixedMath.Fix top = Vec2.Dot(b.right, dir);
        BoplFixedMath.Fix down = Vec2.Dot(b.up, dir);
        bool isl = top < BoplFixedMath.Fix.Zero;
        bool isdwn = down < BoplFixedMath.Fix.Zero;
        if (!isl && !isdwn) {
            return b.center + b.right + b.up;
        }
        if (isl && !isdwn) {
            return b.center - b.right + b.up;
        }
        if (isdwn && !isl) {
            return b.center + b.right - b.up;
        }
        return b.center - b.right - b.up;
    }

    /// <summary>
    /// True only strictly within six raw Fix units of zero.
    /// </summary>
    public static bool IsApproximatelyZero(BoplFixedMath.Fix x) {
        BoplFixedMath.Fix treshHold_PositiveNumber = BoplFixedMath.Fix.FromRaw(6L);
        BoplFixedMath.Fix treshHold_NegativeNumber = BoplFixedMath.Fix.FromRaw(-6L);
        return x < treshHold_PositiveNumber && x > treshHold_NegativeNumber;
    }

    /// <summary>
    /// Like SupportFun_RoundedRect, but when dir is nearly perpendicular to an axis (within six raw
    /// units) it chooses a corner by the sign on the other axis and logs the corner picked. Adding
    /// radius along dir gives the rounded support point only when dir has unit length.
    /// </summary>
    public static Vec2 SupportFun_RoundedRect_slow(RoundedRect rb1, Vec2 dir_normalized) {
        BoplFixedMath.Fix rd = Vec2.Dot(rb1.box.right, dir_normalized);
        BoplFixedMath.Fix ud = Vec2.Dot(rb1.box.up, dir_normalized);
        bool l = rd < BoplFixedMath.Fix.Zero;
        bool u = ud < BoplFixedMath.Fix.Zero;
        BoplFixedMath.Fix threshHold_posNum = BoplFixedMath.Fix.FromRaw(6L);
        BoplFixedMath.Fix threshHold_negNum = BoplFixedMath.Fix.FromRaw(-6L);
        bool isRightZeroish = rd < threshHold_posNum && rd > threshHold_negNum;
        bool isUpZeroish = ud < threshHold_posNum && ud > threshHold_negNum;
        if (isRightZeroish || isUpZeroish) {
            // A nearly zero right component gives bl or tr depending on up, and a nearly zero up
            // component gives tl or br depending on right. When both are near zero, the right test
            // decides.
            if (isRightZeroish && u) {
                UnityEngine.Debug.Log("bl");
                return rb1.box.center - rb1.box.right - rb1.box.up + dir_normalized * rb1.radius;
            }
            if (isRightZeroish && !u) {
                UnityEngine.Debug.Log("tr");
                return rb1.box.center + rb1.box.right + rb1.box.up + dir_normalized * rb1.radius;
            }
            if (isUpZeroish && l) {
                UnityEngine.Debug.Log("tl");
                return rb1.box.center - rb1.box.right + rb1.box.up + dir_normalized * rb1.radius;
            }
            UnityEngine.Debug.Log("br");
            return rb1.box.center + rb1.box.right - rb1.box.up + dir_normalized * rb1.radius;
        }
        if (!l && !u) {
            return rb1.box.center + rb1.box.right + rb1.box.up + dir_normalized * rb1.radius;
        }
        if (l && !u) {
            return rb1.box.center - rb1.box.right + rb1.box.up + dir_normalized * rb1.radius;
        }
        if (u && !l) {
            return rb1.box.center + rb1.box.right - rb1.box.up + dir_normalized * rb1.radius;
        }
        return rb1.box.center - rb1.box.right - rb1.box.up + dir_normalized * rb1.radius;
    }

    /// <summary>
    /// Corner of the box furthest along dir, from the signs of dir on right and up (zero counts as
    /// positive), moved outward along dir by the radius.
    /// </summary>
    public static Vec2 SupportFun_RoundedRect(RoundedRect rb1, Vec2 dir_normalized) {
        BoplFixedMath.Fix rightDot = Vec2.Dot(rb1.box.right, dir_normalized);
        BoplFixedMath.Fix upDot = Vec2.Dot(rb1.box.up, dir_normalized);
        bool isLeft = rightDot < BoplFixedMath.Fix.Zero;
        bool isDown = upDot < BoplFixedMath.Fix.Zero;
        if (!isLeft && !isDown) {
            return rb1.box.center + rb1.box.right + rb1.box.up + dir_normalized * rb1.radius;
        }
        if (isLeft && !isDown) {
            return rb1.box.center - rb1.box.right + rb1.box.up + dir_normalized * rb1.radius;
        }
        if (isDown && !isLeft) {
            return rb1.box.center + rb1.box.right - rb1.box.up + dir_normalized * rb1.radius;
        }
        return rb1.box.center - rb1.box.right - rb1.box.up + dir_normalized * rb1.radius;
    }

    /// <summary>
    /// Vector triple product a×(b×c) for vectors in the plane. With k = b.x*c.y - b.y*c.x, the
    /// result is (a.y*k, -a.x*k). Example: a (1,0), b (1,0), c (0,1) gives k = 1 and result (0,-1).
    /// </summary>
    public static Vec2 TripleProduct(Vec2 a, Vec2 b, Vec2 c) {
        return new Vec2(a.y * (b.x * c.y - b.y * c.x), a.x * (b.y * c.x - b.x * c.y));
    }

    /// <summary>
    /// Same corner choice as the Box overload, but taking precomputed corners so callers need not
    /// rebuild them for each direction.
    /// </summary>
    public static Vec2 SupportFun_box(Vec2 right, Vec2 up, Vec2 tr, Vec2 tl, Vec2 br, Vec2 bl, Vec2 dir) {
        bool isl = Vec2.Dot(right, dir) < BoplFixedMath.Fix.Zero;
        bool isdwn = Vec2.Dot(up, dir) < BoplFixedMath.Fix.Zero;
        if (!isl && !isdwn) {
            return tr;
        }
        if (isl && !isdwn) {
            return tl;
        }
        if (isdwn && !isl) {
            return br;
        }
        return bl;
    }

    /// <summary>
    /// End point of segment a-b furthest along dir. b wins whenever the segment's direction has a
    /// non-negative dot with dir.
    /// </summary>
    public static Vec2 SupportFun_line(Vec2 a, Vec2 b, Vec2 dir) {
        BoplFixedMath.Fix max = Vec2.Dot(b - a, dir);
        if (max < BoplFixedMath.Fix.Zero) {
            return a;
        }
        return b;
    }
}
