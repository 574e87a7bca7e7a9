/*
 * Fixed-point math helpers for the deterministic simulation. They hold no state of their own; only
 * the two Random overloads touch shared state, by drawing from the frame's RNG. The angle helpers
 * work in degrees and build on NormalizedAngle and DeltaAngle, so their results fall in [0,360) or
 * are a signed shortest difference. IsAngleInRange turns angles into direction vectors and tests
 * them with BetweenVectors. CapsulesIntersect rests on the private LineDistance, which falls back
 * to LineToPointDistance and PointToPointDistance when either segment collapses to a single point.
 */
using Photon.Deterministic;
namespace Quantum
{
    // Class that contains useful math functions.
    public static class MathUtils
    {
        #region Conversion Constants

        /// <summary>
        /// Frames per second, built as 6 * 10 = 60; multiply a duration by it to get a frame count,
        /// e.g. 2 s * 60 = 120 frames.
        /// </summary>
        public static FP SecondsToFrame
        {
            get
            {
                return FP._6 * FP._10;
            }
        }

        /// <summary>
        /// Reciprocal of SecondsToFrame (1/60, rounded to fixed-point precision); e.g. 30 frames *
        /// (1/60) = 0.5 s.
        /// </summary>
        public static FP FrameToSeconds
        {
            get
            {
                return FP._1 / SecondsToFrame;
            }
        }

        #endregion

        #region Random

        /// <summary>
        /// Both bounds are inclusive. The value comes from the frame's deterministic RNG, so each
        /// call advances shared state and the order of calls affects later results.
        /// </summary>
        public static unsafe int Random(Frame frame, int minInclusive, int maxInclusive)
        {
            return frame.RNG->NextInclusive(minInclusive, maxInclusive);
        }

        /// <summary>
        /// Fixed-point variant with inclusive bounds; it draws from the same frame RNG as the int
        /// overload.
        /// </summary>
        public static unsafe FP Random(Frame frame, FP minInclusive, FP maxInclusive)
        {
            return frame.RNG->NextInclusive(minInclusive, maxInclusive);
        }

        #endregion

        #region Vectors

        /// <summary>
        /// Returns a vector orthogonal to the input vector.
        /// </summary>
        /// <param name="vector">Vector to get Ortho of.</param>
        /// <returns></returns>
        public static FPVector2 Ortho(FPVector2 vector)
        {
            // Rotates 90° clockwise in a y-up frame, e.g. (1,0) becomes (0,-1).
            return new FPVector2(vector.Y, -vector.X);
        }

        public static FPVector2 ReflectAway(FPVector2 vector, FPVector2 normal)
        {
            // For a unit normal, reflecting flips the sign of the component along the normal. The
            // test below is therefore true only when the input already pointed away from the
            // surface.
            FPVector2 reflectionVector = FPVector2.Reflect(vector, normal);
            if (FPVector2.Dot(reflectionVector, normal) < FP._0)
            {
                // Ortho(-normalAxis) works out to normal and Ortho(normalAxis) to -normal, so
                // either branch reflects across the normal again and restores the input. For a
                // unit normal the returned vector never points into the surface.
                FPVector2 normalAxis = Ortho(normal);
                if (FPVector2.Dot(reflectionVector, normalAxis) > FP._0)
                {
                    reflectionVector = FPVector2.Reflect(reflectionVector, Ortho(normalAxis * -FP._1));
                }
                else
                {
                    reflectionVector = FPVector2.Reflect(reflectionVector, Ortho(normalAxis));
                }
            }
            return reflectionVector;
        }

        public static FPVector2 ProjectPointOnSegment(FPVector2 segmentStart, FPVector2 segmentEnd, FPVector2 point, bool clamp = false)
        {
            FPVector2 a = segmentStart;
            FPVector2 ap = point - segmentStart;
            FPVector2 ab = segmentEnd - segmentStart;

            // t = (ap·ab)/(ab·ab) gives the position along the line through both endpoints. The
            // divisor is the squared segment length, so the endpoints must differ. Example: start
            // (0,0), end (4,0), point (1,3) gives t = 4/16 = 0.25, so the result is (1,0).
            FPVector2 closestPoint = FPVector2.Dot(ap, ab) / FPVector2.Dot(ab, ab) * ab;
            closestPoint += a;

            if (clamp)
            {
                // Clamps each component to the segment's bounding box, which moves a point past an
                // end onto that end. Example: point (6,3) projects to (6,0) and clamps to (4,0).
                closestPoint = FPVector2.Clamp(closestPoint, FPVector2.Min(segmentStart, segmentEnd), FPVector2.Max(segmentStart, segmentEnd));
            }

            return closestPoint;
        }

        #endregion

        #region Transforms

        public static FPVector3 GlobalPoint(FPVector3 point, FPVector3 transformPosition, FPQuaternion transformRotation, FPVector3 transformScale)
        {
            // A zero local point maps straight to the position, which skips building the matrix.
            if (point == FPVector3.Zero)
            {
                return transformPosition;
            }
            // The TRS matrix applies scale, then rotation, then translation.
            return FPMatrix4x4.TRS(transformPosition, transformRotation, transformScale).MultiplyPoint3x4(point);
        }

        /// <summary>
        /// Converts point from the entity's local coordinates to world coordinates.
        /// </summary>
        /// <param name="frame">Current frame.</param>
        /// <param name="entity">Entity.</param>
        /// <param name="transform">Entity's transform.</param>
        /// <param name="point">Point to convert.</param>
        /// <param name="ignoreScale">If set to true, the point will not get transformed inherit the transform scale.</param>
        /// <returns>Position of the object in world space.</returns>
        public static unsafe FPVector2 LocalToWorldPoint(this Frame frame, EntityRef entity, Transform2D* transform, FPVector2 point, bool ignoreScale = false)
        {
            FPVector2 worldPoint = FPVector2.Zero;
            // Entities with a GameEntity delegate to it and pass ignoreScale along. Other entities
            // only get the position added, with no rotation or scale applied.
            if (EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity))
            {
                worldPoint = gameEntity->LocalToWorldPoint(transform->Position, point, ignoreScale);
            }
            else
            {
                worldPoint = point + transform->Position;
            }
            return worldPoint;
        }

        #endregion

        #region Rotations

        public static FPVector2 RotatePointAroundPivot(FPVector2 point, FPVector2 pivot, FP angle)
        {
            // Shortcut for exactly 0 or 360 only; other full turns such as 720 or -360 still go
            // through the trigonometry.
            if (angle == 0 || angle == 360)
            {
                return point;
            }

            FP angleInRadian = angle * FP.Deg2Rad;
            FP cosAngle = FPMath.Cos(angleInRadian);
            FP sinAngle = FPMath.Sin(angleInRadian);

            FP translatedX = point.X - pivot.X;
            FP translatedY = point.Y - pivot.Y;

            // Standard counterclockwise rotation about the pivot. Example: point (2,0), pivot
            // (1,0), 90° translates to (1,0), rotates to (0,1) and returns (1,1).
            FP rotatedX = translatedX * cosAngle - translatedY * sinAngle + pivot.X;
            FP rotatedY = translatedX * sinAngle + translatedY * cosAngle + pivot.Y;

            return new FPVector2(rotatedX, rotatedY);
        }

        #endregion

        #region Angles

        /// <summary>
        /// Gets the normalized angle of angle.
        /// </summary>
        /// <param name="angle">Angle.</param>
        public static FP NormalizedAngle(this FP angle)
        {
            // C# % keeps the sign of the dividend, so adding 360 and taking the modulo again maps
            // negatives into [0,360). Examples: -30 → -30 + 360 = 330, and 370 → 10.
            FP normalizedAngle = (angle % 360 + 360) % 360;
            return normalizedAngle;
        }

        public static FP ClosestAngleDifference(FP angle1, FP angle2)
        {
            angle1 = NormalizedAngle(angle1);
            angle2 = NormalizedAngle(angle2);
            FP diff = angle2 - angle1;

            // Folds the difference into [-180,180], giving the shorter way round. Examples: 350 →
            // 10 gives -340 + 360 = 20; 10 → 350 gives 340 - 360 = -20. Exactly 180 is left as it
            // is.
            if (diff > 180)
            {
                diff -= 360;;
            }
            else if (diff < -180)
            {
                diff += 360;
            }

            return diff;
        }

        public static FP AngleLinearInterpolation(FP angle1, FP angle2, FP t)
        {
            angle1 = NormalizedAngle(angle1);
            angle2 = NormalizedAngle(angle2);
            
            FP angleDiff = ClosestAngleDifference(angle1, angle2);
            
            // Moves along the shortest arc, then renormalizes. Example: 350 → 10 with t = 0.5
            // gives 350 + 10 = 360, which becomes 0. The value of t is not clamped.
            FP angleResult = angle1 + t * angleDiff;

            angleResult = NormalizedAngle(angleResult);

            return angleResult;
        }

        #endregion

        #region Directions

        public static FPVector2 GetDirectionFromAngle(FP angle)
        {
            FP angleInRadian = FP.Deg2Rad * angle;
            // Unit direction for an angle in degrees: 0 → (1,0), 90 → (0,1).
            return new FPVector2(FPMath.Cos(angleInRadian), FPMath.Sin(angleInRadian));
        }

        #endregion

        #region Move Towards

        public static FP MoveTowards(FP current, FP target, FP maxDelta)
        {
            // Snaps to the target once it is within one step. Example: current 0, target 5,
            // maxDelta 2 returns 2, while current 4 returns 5.
            if (FPMath.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + FPMath.Sign(target - current) * maxDelta;
        }

        #endregion Move Towards

        #region Move Towards Angle

        public static FP MoveTowardsAngle(FP current, FP target, FP maxDelta)
        {
            FP deltaAngle = DeltaAngle(current, target);
            // Inside the step range the raw target is returned, which may not be normalized.
            if (-maxDelta < deltaAngle && deltaAngle < maxDelta)
            {
                return target;
            }

            // Rewriting the target as current + delta makes the linear MoveTowards follow the
            // shortest arc. Example: current 350, target 10, maxDelta 5 gives delta 20 and target
            // 370, so the result is 355. The result is not normalized.
            target = current + deltaAngle;
            return MoveTowards(current, target, maxDelta);
        }

        public static FP DeltaAngle(FP current, FP target)
        {
            // Repeat yields [0,360), and the subtraction below maps that to (-180,180]. Example:
            // current 10, target 350 gives 340, which becomes -20.
            FP num = FPMath.Repeat(target - current, 360);
            if (num > 180)
                num -= 360;
            return num;
        }

        #endregion Move Towards Angle

        #region Angle Between Points

        public static FP AngleBetweenPoints(FPVector2 from, FPVector2 to)
        {
            FPVector2 dirToPoint = (to - from).Normalized;
            // Atan2 returns (-180,180] in degrees. Negative values are shifted into [0,360); e.g.
            // from (0,0) to (0,-1) gives -90 → 270.
            FP angle = FPMath.Atan2(dirToPoint.Y, dirToPoint.X) * FP.Rad2Deg;
            if (angle < 0)
            {
                angle = 360 + angle;
            }
            return angle;
        }

        #endregion Angle Between Points

        #region Between Vectors

        /// <summary>
        /// Returns true if the given vector is between the limit vectors.
        /// </summary>
        /// <param name="vectorToCheck">The vector to check.</param>
        /// <param name="limitA">Limit vector A.</param>
        /// <param name="limitB">Limit vector B.</param>
        public static bool BetweenVectors(FPVector2 vectorToCheck, FPVector2 limitA, FPVector2 limitB)
        {
            // Only the signs of the cross products matter, so vector lengths have no effect, and a
            // zero cross (collinear with a limit) counts as inside. The test picks out the smaller
            // sector between the limits. Example: A=(1,0), B=(0,1), V=(1,1) gives products 1·1 and
            // (-1)·(-1), so true; V=(-1,-1) gives cross1 = -1, so false.
            FP cross1 = FPVector2.Cross(limitA, vectorToCheck);
            FP cross2 = FPVector2.Cross(limitA, limitB);
            FP cross3 = FPVector2.Cross(limitB, vectorToCheck);
            FP cross4 = FPVector2.Cross(limitB, limitA);
            
            // A_limit x Vector_check, A_limit x B_limit
            // B_limit x Vector_check, B_limit x A_limit

            // If the two cross products of V to check are of the same sign as the two limits respectively, the given vector
            // is actually between them.
            if (cross1 * cross2 >= 0 &&
                cross3 * cross4 >= 0)
            {
                return true;
            }
            return false;
        }

        #endregion Between Vectors

        #region Is Angle In Range

        public static bool IsAngleInRange(FP angle, FP start, FP end, bool invertX)
        {
            angle *= FP.Deg2Rad;
            start *= FP.Deg2Rad;
            end *= FP.Deg2Rad;

            // The arc tested is always the one that contains the arithmetic mean. Start 0/end 270
            // and start 270/end 0 both test the 270° arc through 135°. Halving it keeps each half
            // under 180°, which BetweenVectors needs because it only recognizes the smaller
            // sector. Example: angle 200 lies between 135 and 270, so the result is true.
            FP meanAngle = (start + end) / 2;

            // invertX mirrors the limit and mean vectors horizontally but not the tested angle, so
            // the arc is checked as if reflected across the Y axis.
            FP invert = invertX ? -1 : 1;

            FPVector2 startVector = new FPVector2(FPMath.Cos(start) * invert, FPMath.Sin(start));
            FPVector2 endVector = new FPVector2(FPMath.Cos(end) * invert, FPMath.Sin(end));
            FPVector2 angleVector = new FPVector2(FPMath.Cos(angle), FPMath.Sin(angle));
            FPVector2 meanVector = new FPVector2(FPMath.Cos(meanAngle) * invert, FPMath.Sin(meanAngle));

            // Checks if the angle vector is between start and mean angle vectors, or end and mean angle vectors.
            if (BetweenVectors(angleVector, startVector, meanVector) || BetweenVectors(angleVector, endVector, meanVector))
            {
                return true;
            }
            return false;
        }

        #endregion Is Angle In Range

        #region Truncate FP value

        public static FP TruncFP(FP fp)
        {
            // Rounds to the nearest thousandth rather than cutting digits off: 1.23456 → 1234.56 →
            // 1235 → 1.235, to within fixed-point precision.
            return FPMath.Round(fp * FP._1000) / FP._1000;
        }

        #endregion

        #region MapRanges

        /// <summary>
        /// Linear remap between ranges. Example: 5 in 0..10 mapped to 100..200 gives t = 0.5 and
        /// returns 150.
        /// </summary>
        public static FP MapRange(FP value, FP from1, FP from2, FP to1, FP to2)
        {
            // interpolate value first to compare to value
            FP t = FPMath.InverseLerp(from1, from2, value);
            // map target value on interpolate
            FP mapped = FPMath.Lerp(to1, to2, t);

            return mapped;
        }

        #endregion

        #region Rect

        public static SimpleAABB MultiplyRect(SimpleAABB originalRect, FP multiplier)
        {
            // Half-extents of the scaled rect, so the rect grows or shrinks around its center.
            // Example: a 4x2 rect at (0,0) scaled by 2 has half-extents (4,2), giving TopLeft
            // (-4,2) and BottomRight (4,-2) in y-up coordinates.
            FPVector2 size = new FPVector2(originalRect.Width, originalRect.Height) * multiplier * FP._0_50;

            return new SimpleAABB
            {
                TopLeft = new FPVector2
                {
                    X = originalRect.Center.X - size.X,
                    Y = originalRect.Center.Y + size.Y
                },
                BottomRight = new FPVector2
                {
                    X = originalRect.Center.X + size.X,
                    Y = originalRect.Center.Y - size.Y
                }
            };
        }

        #endregion

        #region Capsules

        public static bool CapsulesIntersect(FPVector2 capsule1PointA, FPVector2 capsule1PointB, FP capsule1Radius, FPVector2 capsule2PointA, FPVector2 capsule2PointB, FP capsule2Radius)
        {
            FP distance = LineDistance(capsule1PointA, capsule1PointB, capsule2PointA, capsule2PointB);

            // Treats each capsule as a segment with a radius; touching exactly counts as an
            // intersection.
            return distance <= (capsule1Radius + capsule2Radius);   
        }

        #endregion

        #region Vectors

        public static FPVector2 ClampVector(FPVector2 vector, FP length)
        {
            // Shortens overly long vectors and keeps their direction. Example: (3,4) with length 2
            // becomes (1.2,1.6).
            if (vector.Magnitude > length)
            {
                return vector.Normalized * length;
            }
            return vector;
        }

        #endregion

        #region Distances

        private static FP LineDistance(FPVector2 a0, FPVector2 a1, FPVector2 b0, FPVector2 b1)
        {
            // Collapsed segments are handled first as point cases, because the general solution
            // below needs a non-zero a and c.
            if (a0 == a1)
            {
                if (b0 == b1)
                {
                    if (a0 == b0)
                    {
                        return FP._0;
                    }
                    return PointToPointDistance(a0, b0);
                }
                return LineToPointDistance(a0, b0, b1);
            }

            if (b0 == b1)
            {
                return LineToPointDistance(b0, a0, a1);
            }

            // Segments are parametrized as a0 + s·u and b0 + t·v with s and t in [0,1], and s =
            // sN/sD, t = tN/tD. Example: (0,0)-(2,0) against (1,1)-(1,3) gives a=4, b=0, c=4,
            // d=-2, e=-2, D=16, sN=8 and tN=-8. The t clamp then sets s = 2/4, so dP = (0,-1) and
            // the distance is 1.
            FPVector2 u = a1 - a0;
            FPVector2 v = b1 - b0;
            FPVector2 w = a0 - b0;

            FP a = FPVector2.Dot(u, u);         // always >= 0
            FP b = FPVector2.Dot(u, v);
            FP c = FPVector2.Dot(v, v);         // always >= 0
            FP d = FPVector2.Dot(u, w);
            FP e = FPVector2.Dot(v, w);
            FP D = a * c - b * b;        // always >= 0
            FP sc, sN, sD = D;       // sc = sN / sD, default sD = D >= 0
            FP tc, tN, tD = D;       // tc = tN / tD, default tD = D >= 0 
            FP tol = FP.FromRaw(65); // 0.001 in raw FP

            // compute the line parameters of the two closest points
            if (D < tol)
            { // the lines are almost parallel
                sN = FP._0;        // force using point P0 on segment S1
                sD = FP._1;        // to prevent possible division by 0.0 later
                tN = e;
                tD = c;
            }
            else
            {                 // get the closest points on the infinite lines
                // These are the closest parameters on the infinite lines. If s leaves [0,1], it is
                // pinned to that edge and t is recomputed for it: e/c at s=0, (e+b)/c at s=1.
                sN = (b * e - c * d);
                tN = (a * e - b * d);
                if (sN < FP._0)
                {        // sc < 0 => the s=0 edge is visible
                    sN = 0;
                    tN = e;
                    tD = c;
                }
                else if (sN > sD)
                { // sc > 1 => the s=1 edge is visible
                    sN = sD;
                    tN = e + b;
                    tD = c;
                }
            }

            // If t leaves [0,1], it is pinned and s is re-solved on that edge, as -d/a at t=0 or
            // (b-d)/a at t=1, then clamped to [0,1].
            if (tN < FP._0)
            {            // tc < 0 => the t=0 edge is visible
                tN = FP._0;
                // recompute sc for this edge
                if (-d < FP._0)
                    sN = FP._0;
                else if (-d > a)
                    sN = sD;
                else
                {
                    sN = (-d);
                    sD = a;
                }
            }
            else if (tN > tD)
            {      // tc > 1  => the t=1 edge is visible
                tN = tD;
                // recompute sc for this edge
                if ((-d + b) < FP._0)
                    sN = FP._0;
                else if ((-d + b) > a)
                    sN = sD;
                else
                {
                    sN = (-d + b);
                    sD = a;
                }
            }
            // finally do the division to get sc and tc
            sc = (FPMath.Abs(sN) < tol ? FP._0 : sN / sD);
            tc = (FPMath.Abs(tN) < tol ? FP._0 : tN / tD);

            // get the difference of the two closest points
            FPVector2 dP = w + (sc * u) - (tc * v);  // = S1(sc) - S2(tc)

            return dP.Magnitude;
        }

        public static FP LineToPointDistance(FPVector2 a0, FPVector2 b0, FPVector2 b1)
        {
            // A point equal to an endpoint returns 0 early. A collapsed segment (b0 == b1) gives
            // c1 = 0 below and so falls through to the distance to b0.
            if (a0 == b0 || a0 == b1)
            {
                return FP._0;
            }

            FPVector2 v = b1 - b0;
            FPVector2 w = a0 - b0;

            FP c1 = FPVector2.Dot(w, v);
            // c1 ≤ 0 means the point projects before b0, and c2 ≤ c1 means it projects past b1.
            // Otherwise the foot of the perpendicular is used. Example: point (1,1) against
            // (0,0)-(2,0) gives c1=2, c2=4, a foot at (1,0) and a distance of 1.
            if (c1 <= 0)
            {
                return PointToPointDistance(a0, b0);
            }

            FP c2 = FPVector2.Dot(v, v);
            if (c2 <= c1)
            {
                return PointToPointDistance(a0, b1);
            }

            FP b = c1 / c2;
            FPVector2 pointOnLine = b0 + b * v;

            return PointToPointDistance(a0, pointOnLine);
        }

        public static FP PointToPointDistance(FPVector2 a0, FPVector2 b0)
        {
            return (b0 - a0).Magnitude;
        }

        #endregion

        #region Intersections

        /// <summary>
        /// Checks if a given point is contained inside a rect area. Doesn't work for rotated.
        /// </summary>
        /// <param name="topLeft">Rect top left position.</param>
        /// <param name="bottomRight">Rect bottom right position.</param>
        /// <param name="point">Point.</param>
        public static bool IntersectsExclusive(FPVector2 topLeft, FPVector2 bottomRight, FPVector2 point)
        {
            // Strict comparisons exclude points on the border. TopLeft must have the smaller X and
            // the larger Y (y-up); otherwise no point passes.
            return point.X > topLeft.X && 
                   point.X < bottomRight.X &&
                   point.Y < topLeft.Y &&
                   point.Y > bottomRight.Y;
        }

        #endregion

        #region Bit

        public static bool IsPowerOfTwo(int num)
        {
            // num & (num - 1) clears the lowest set bit, so it is zero only when exactly one bit
            // is set. Examples: 8 & 7 = 0, while 6 & 5 = 4. Non-positive values, including
            // int.MinValue, are rejected.
            if (num <= 0 || (num & (num - 1)) != 0)
            {
                return false;
            }
            return true;
        }

        public static int FindSetBitPosition(int num)
        {
            if (!IsPowerOfTwo(num))
                return -1; // Invalid input

            int bitMask = 1;
            int position = 1;

            // The position is 1-based: 1 → 1, 8 → 4. The loop ends because the power-of-two check
            // guarantees a set bit.
            while ((bitMask & num) == 0)
            {
                bitMask <<= 1;
                position++;
            }

            return position;
        }

        #endregion
    }
}
