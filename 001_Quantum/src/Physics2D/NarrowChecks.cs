/*
 * Narrow-phase 2D collision tests in 16.16 fixed point, where each shape pair has its own static
 * class that reads both entries' shapes and narrow data (position, rotation sine and cosine) and
 * reports whether they overlap. Check and CheckUnindexed pass a manifold info to Dispatch, which
 * puts the entries in the order each pair class expects. Check also falls back to Sweep for CCD
 * manifolds: Sweep moves the entries in steps, reruns Dispatch at each step and then puts the
 * positions back. When detailedManifold is true the pair classes write normal, penetration and
 * contact points into the shared manifold, and when it is false they skip most of that work.
 * LinecastBody clips a segment against a single entry and fills a Hit, while
 * PolygonPolygon.Polygon gives polygons and boxes one vertex-and-normal view that several of these
 * classes share; box views live in per-thread scratch buffers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum.Physics2D
{
    /// <summary>
    /// Static-only holder of the pair checks. Every product of two raw FP values is shifted right
    /// by 16 to stay in the same scale, so raw 65536 is one unit. For example, 2.0 (131072) times
    /// 1.5 (98304) gives 12884901888, and shifting that by 16 gives 196608, which is 3.0.
    /// </summary>
    internal class NarrowChecks
    {
        /// <summary>
        /// Dispatches a pair to the check for its two shape types, swapping the entries first when
        /// the check expects them the other way around. A CCD pair that does not touch now is swept
        /// over the step, and its time of impact is kept on the manifold.
        /// </summary>
        public static unsafe bool Check(FrameThreadSafe frame, Scene2D* scene, CollisionManifoldInfo2D* info, bool detailedManifold)
        {
            // An overlap at the current positions means contact already exists at the start of the
            // step, so the time of impact is zero and no sweep is run.
            if (Dispatch(frame, scene, info, detailedManifold))
            {
                info->Manifold->TimeOfImpact = FP._0;
                return true;
            }

            // Pairs whose manifold does not use CCD stop at the discrete test, and for them a miss
            // is final.
            if (info->Manifold->UsesCcd == false)
            {
                return false;
            }

            // For a child of a compound (non-negative CompoundRootIndex), the body and its
            // velocity are read from the compound root. The child entry itself is still what Sweep
            // moves and tests.
            var a = info->EntryA->CompoundRootIndex >= 0 ? info->EntryA->CompoundRoot : info->EntryA;
            var b = info->EntryB->CompoundRootIndex >= 0 ? info->EntryB->CompoundRoot : info->EntryB;
            // dt stays a raw value, and each translation component is velocity times dt in fixed
            // point. For example, a velocity of 2.0 (raw 131072) over a dt of 0.5 (raw 32768)
            // gives 131072·32768 >> 16 = 65536, which is a move of 1.0.
            var dt = scene->DeltaTime.RawValue;
            var translationA = default(FPVector2);
            var translationB = default(FPVector2);
            // An entry without a dynamic body keeps a zero translation. If neither entry has one,
            // the sweep only repeats the test at the same place.
            if (a->HasDynamicBody)
            {
                translationA.X.RawValue = a->Body->Velocity.X.RawValue * dt >> 16;
                translationA.Y.RawValue = a->Body->Velocity.Y.RawValue * dt >> 16;
            }
            if (b->HasDynamicBody)
            {
                translationB.X.RawValue = b->Body->Velocity.X.RawValue * dt >> 16;
                translationB.Y.RawValue = b->Body->Velocity.Y.RawValue * dt >> 16;
            }

            // The step count comes from the scene's CCD settings, and Sweep raises it to at least
            // two. On a hit the manifold holds the contact of the sampled moment, and the fraction
            // of the step is stored next to it.
            if (Sweep(frame, info, translationA, translationB, scene->CachedSettings.CCDSettings.MaxTimeOfImpactIterations, out var toi, scene, detailedManifold))
            {
                info->Manifold->TimeOfImpact = toi;
                return true;
            }
            return false;
        }

        /// <summary>
        /// For entries that are not part of the scene (query shapes): the entries are swapped by
        /// pointer only.
        /// </summary>
        public static unsafe bool CheckUnindexed(FrameThreadSafe frame, CollisionManifoldInfo2D* info, bool detailedManifold)
        {
            // A null scene makes Dispatch swap the entry pointers itself and toggle NormalInverted
            // instead of calling InvertEntries.
            return Dispatch(frame, null, info, detailedManifold);
        }

        /// <summary>
        /// Picks the pair check by shape type. In the null-scene branch the pointers themselves are
        /// swapped, so a later call on the same info finds them in the expected order and does not
        /// swap them back.
        /// </summary>
        static unsafe bool Dispatch(FrameThreadSafe frame, Scene2D* scene, CollisionManifoldInfo2D* info, bool detailedManifold)
        {
            var typeA = info->EntryA->Shape->_type;
            var typeB = info->EntryB->Shape->_type;
            // checks take the lower type first, except box against circle, which takes the box first
            var swap = (typeA > typeB && !(typeA == Shape2DType.Box && typeB == Shape2DType.Circle)) || (typeA == Shape2DType.Circle && typeB == Shape2DType.Box);
            if (swap)
            {
                // With a scene the reordering is left to InvertEntries. Otherwise only the two
                // pointers are exchanged, and NormalInverted is flipped to record that the pair
                // was reversed.
                if (scene != null)
                {
                    info->InvertEntries(scene);
                }
                else
                {
                    var t = info->EntryA;
                    info->EntryA = info->EntryB;
                    info->EntryB = t;
                    info->Manifold->NormalInverted = !info->Manifold->NormalInverted;
                }
                // The local types are swapped as well, so the switch below matches the new EntryA
                // and EntryB.
                var tt = typeA;
                typeA = typeB;
                typeB = tt;
            }

            // Any pair without a case here, such as one with a Compound shape, falls through and
            // reports no collision.
            switch (typeA)
            {
                case Shape2DType.Circle:
                    switch (typeB)
                    {
                        case Shape2DType.Circle:  return CircleCircle.Check(info, detailedManifold);
                        case Shape2DType.Polygon: return CirclePolygon.Check(frame, info, detailedManifold);
                        case Shape2DType.Edge:    return CircleEdge.Check(info, detailedManifold);
                    }
                    break;
                case Shape2DType.Polygon:
                    switch (typeB)
                    {
                        case Shape2DType.Polygon:
                        // Polygon against Box goes to the polygon check, because
                        // PolygonPolygon.Polygon.Set gives a box a four-vertex polygon view.
                        case Shape2DType.Box:     return PolygonPolygon.Check(frame, info, detailedManifold);
                        case Shape2DType.Edge:    return PolygonEdge.Check(frame, info, detailedManifold);
                    }
                    break;
                case Shape2DType.Box:
                    switch (typeB)
                    {
                        case Shape2DType.Circle:  return BoxCircle.Check(info, detailedManifold);
                        case Shape2DType.Box:     return BoxBox.Check(info, detailedManifold);
                        case Shape2DType.Edge:    return BoxEdge.Check(info, detailedManifold);
                    }
                    break;
                case Shape2DType.Edge:
                    if (typeB == Shape2DType.Edge)
                    {
                        return EdgeEdge.Check(info, detailedManifold);
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Moves both entries along their translations in equal time steps and returns the first
        /// fraction of the step, in [0, 1], at which they touch. The manifold then holds the
        /// contact of that moment. Positions are restored afterwards.
        /// </summary>
        public static unsafe bool Sweep(FrameThreadSafe frame, CollisionManifoldInfo2D* info, FPVector2 translationA, FPVector2 translationB, int steps, out FP timeOfImpact, Scene2D* scene = null, bool detailedManifold = true)
        {
            // Clamping to two keeps the divisor non-zero and always samples at least 0, 0.5 and 1.
            // The loop visits steps + 1 moments, from the start of the step to its end inclusive.
            steps = Math.Max(2, steps);
            var entryA = info->EntryA;
            var entryB = info->EntryB;
            // The start positions are kept by value so they can be written back after the loop.
            // entryA and entryB are taken before any Dispatch inside the loop, so each saved
            // position goes back to the entry it came from even if the info is reordered.
            var startA = entryA->Narrow.Position;
            var startB = entryB->Narrow.Position;
            var found  = false;
            // If no sample touches, timeOfImpact is left at 1 and the method returns false.
            timeOfImpact = FP._1;
            for (var i = 0; i <= steps && found == false; i++)
            {
                // t is the raw fraction i/steps. With steps = 4 it runs 0, 16384, 32768, 49152 and
                // 65536, that is 0, 0.25, 0.5, 0.75 and 1.
                var t = i * FP._1.RawValue / steps;
                // The entries' own narrow positions are moved, so the pair checks read the sampled
                // positions. Rotation is not changed during the sweep.
                entryA->Narrow.Position.X.RawValue = startA.X.RawValue + (translationA.X.RawValue * t >> 16);
                entryA->Narrow.Position.Y.RawValue = startA.Y.RawValue + (translationA.Y.RawValue * t >> 16);
                entryB->Narrow.Position.X.RawValue = startB.X.RawValue + (translationB.X.RawValue * t >> 16);
                entryB->Narrow.Position.Y.RawValue = startB.Y.RawValue + (translationB.Y.RawValue * t >> 16);
                // The manifold is reset before each sample, so a miss leaves nothing behind and
                // only the touching sample's normal, penetration and contacts remain.
                var m = info->Manifold;
                m->Penetration = default;
                m->Normal = default;
                m->ClearContactPoints();
                // The loop stops at the first touching sample, so the reported fraction is the
                // earliest sample that overlaps.
                if (Dispatch(frame, scene, info, detailedManifold))
                {
                    timeOfImpact.RawValue = t;
                    found = true;
                }
            }
            // The positions are restored whether or not a hit was found.
            entryA->Narrow.Position = startA;
            entryB->Narrow.Position = startB;
            return found;
        }
        /// <summary>
        /// Clips a segment against an axis-aligned box in the box's frame, Liang–Barsky style. For
        /// each of the four sides, p is the direction component pointing out through that side, q
        /// is the start's distance inside it, and q/p is where the line crosses it. Entering
        /// crossings (p &lt; 0) raise u1 and record that side's outward normal; leaving crossings
        /// (p &gt; 0) lower u2. A hit needs u1 ≤ u2 and 0 ≤ u1 ≤ 1. A start inside the box gives u1
        /// &lt; 0, so such a segment reports no hit.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static unsafe bool LineBoxLocalSpace(ref FPVector2 localStart, ref FPVector2 localEnd, ref FPVector2 min, ref FPVector2 max, out FPVector2 contact, out FPVector2 normal, out FP normalizedDist)
        {
            var direction = default(FPVector2);
            contact = default;
            normal = default;
            normalizedDist = default;
            direction.X.RawValue = localEnd.X.RawValue - localStart.X.RawValue;
            direction.Y.RawValue = localEnd.Y.RawValue - localStart.Y.RawValue;
            // Two stack buffers of four FP each hold p and q, with the sides in the order min x,
            // max x, min y, max y.
            var p = stackalloc byte[sizeof(FP) * 4];
            var q = stackalloc byte[sizeof(FP) * 4];
            var pPtr = (FP*)p;
            var qPtr = (FP*)q;

            pPtr[0].RawValue = -direction.X.RawValue;
            pPtr[1].RawValue = direction.X.RawValue;
            pPtr[2].RawValue = -direction.Y.RawValue;
            pPtr[3].RawValue = direction.Y.RawValue;

            qPtr[0].RawValue = localStart.X.RawValue - min.X.RawValue;
            qPtr[1].RawValue = max.X.RawValue - localStart.X.RawValue;
            qPtr[2].RawValue = localStart.Y.RawValue - min.Y.RawValue;
            qPtr[3].RawValue = max.Y.RawValue - localStart.Y.RawValue;

            var u1 = FP.MinValue;
            var u2 = FP.MaxValue;
            for (var i = 0; i < 4; i++)
            {
                // A zero p means the segment runs parallel to that side. It misses when the start
                // lies outside that side (q < 0); otherwise the side sets no limit.
                if (pPtr[i].RawValue == 0)
                {
                    if (qPtr[i].RawValue < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    // q is shifted up 16 bits so the quotient stays in raw scale. For example, q =
                    // 1.0 (65536) and p = -2.0 (-131072) give t = -32768, which is -0.5.
                    var t = (qPtr[i].RawValue << 16) / pPtr[i].RawValue;
                    if (pPtr[i].RawValue < 0 && u1.RawValue < t)
                    {
                        u1.RawValue = t;
                        // Side index maps to outward normal: 0 gives (-1, 0), 1 gives (1, 0), 2
                        // gives (0, -1) and 3 gives (0, 1). The normal kept is the one from the
                        // side that last raised u1.
                        normal.X.RawValue = i == 0 ? -FP._1.RawValue : (i == 1 ? FP._1.RawValue : 0);
                        normal.Y.RawValue = i == 2 ? -FP._1.RawValue : (i == 3 ? FP._1.RawValue : 0);
                    }
                    else if (pPtr[i].RawValue > 0 && u2.RawValue > t)
                    {
                        u2.RawValue = t;
                    }
                }
            }

            // If no side ever raised u1, as for a zero-length segment, u1 is still FP.MinValue and
            // fails the u1 < 0 test.
            if (u1.RawValue > u2.RawValue || u1.RawValue > FP._1.RawValue || u1.RawValue < 0)
            {
                return false;
            }

            // The contact is the start moved by u1 times the direction, and u1 is also returned as
            // the fraction along the segment.
            contact.X.RawValue = localStart.X.RawValue + ((u1.RawValue * direction.X.RawValue) >> 16);
            contact.Y.RawValue = localStart.Y.RawValue + ((u1.RawValue * direction.Y.RawValue) >> 16);
            normalizedDist = u1;
            return true;
        }

        /// <summary>
        /// Segment-against-one-entry tests that fill a Hit with the touch point, the fraction of
        /// the segment travelled, the shape's identity and user tag, and optionally a world-space
        /// normal.
        /// </summary>
        public static class LinecastBody
        {
            /// <summary>
            /// Picks the test by the entry's shape type, and Compound gives no hit. Identity
            /// follows StaticColliderIndex: a negative index stores the entity Ref, otherwise
            /// mapGuid is stored. Normal stays zero unless computeDetailedInfo is set.
            /// </summary>
            public static unsafe bool Check(FrameThreadSafe frame, AssetGuid mapGuid, Entry2D* b, ref FPVector2 start, ref FPVector2 end, bool computeDetailedInfo, out Hit hit)
            {
                hit         = default;
                var aPtr    = b->Shape;
                switch (aPtr->_type)
                {
                    case Shape2DType.Circle:
                        // The circle helper writes the touch point and the fraction along the
                        // segment straight into the hit.
                        if (FPCollision.LineIntersectsCircle(start, end, b->Narrow.Position, aPtr->Circle.Radius, out hit.Point, out hit.CastDistanceNormalized, true))
                        {
                            hit._staticColliderIndex = b->StaticColliderIndex;
                            if (hit._staticColliderIndex < 0)
                            {
                                hit._entity = b->Ref;
                            }
                            else
                            {
                                hit._mapGuid = mapGuid;
                            }
                            hit.ShapeUserTag = aPtr->UserTag;
                            hit.IsTrigger    = b->Collider->IsTrigger;
                            if (computeDetailedInfo)
                            {
                                // The circle normal is the direction from the centre to the touch
                                // point, normalised, so it points out of the circle.
                                hit.Normal.X.RawValue = hit.Point.X.RawValue - b->Narrow.Position.X.RawValue;
                                hit.Normal.Y.RawValue = hit.Point.Y.RawValue - b->Narrow.Position.Y.RawValue;
                                hit.Normal = FPVector2.Normalize(hit.Normal);
                            }
                            return true;
                        }
                        break;
                    case Shape2DType.Box:
                        // The box test runs in the box's frame. Start and end are shifted by the
                        // box position and turned by the inverse rotation, x' = x·cos + y·sin and
                        // y' = y·cos − x·sin. With a 90° box (sin 1, cos 0), a relative point (0,
                        // 2) becomes (2, 0).
                        var rotSin    = b->Narrow.RotSin.RawValue;
                        var rotCos    = b->Narrow.RotCos.RawValue;
                        var boxPos    = b->Narrow.Position;
                        var ext       = aPtr->Box._extents;
                        // In that frame the box spans -extents to +extents, so boxMin is the
                        // negated extents and the extents themselves serve as the maximum.
                        var boxMin    = default(FPVector2);
                        boxMin.X.RawValue = -ext.X.RawValue;
                        boxMin.Y.RawValue = -ext.Y.RawValue;
                        var relative = default(FPVector2);
                        relative.X.RawValue = start.X.RawValue - boxPos.X.RawValue;
                        relative.Y.RawValue = start.Y.RawValue - boxPos.Y.RawValue;
                        var lStart = default(FPVector2);
                        lStart.X.RawValue = ((relative.X.RawValue * rotCos) >> 16) + ((relative.Y.RawValue * rotSin) >> 16);
                        lStart.Y.RawValue = ((relative.Y.RawValue * rotCos) >> 16) - ((relative.X.RawValue * rotSin) >> 16);
                        relative.X.RawValue = end.X.RawValue - boxPos.X.RawValue;
                        relative.Y.RawValue = end.Y.RawValue - boxPos.Y.RawValue;
                        var lEnd = default(FPVector2);
                        lEnd.X.RawValue = ((relative.X.RawValue * rotCos) >> 16) + ((relative.Y.RawValue * rotSin) >> 16);
                        lEnd.Y.RawValue = ((relative.Y.RawValue * rotCos) >> 16) - ((relative.X.RawValue * rotSin) >> 16);
                        // The fraction along the segment is written straight into the hit. It is
                        // the same in both frames because the transform is rigid.
                        if (LineBoxLocalSpace(ref lStart, ref lEnd, ref boxMin, ref ext, out var lContact, out var lNormal, out hit.CastDistanceNormalized))
                        {
                            hit._staticColliderIndex = b->StaticColliderIndex;
                            if (hit._staticColliderIndex < 0)
                            {
                                hit._entity = b->Ref;
                            }
                            else
                            {
                                hit._mapGuid = mapGuid;
                            }
                            hit.ShapeUserTag                = aPtr->UserTag;
                            hit.IsTrigger                   = b->Collider->IsTrigger;
                            // The local contact is turned back with the forward rotation and moved
                            // by the box position. The normal below is only rotated, since a
                            // direction takes no translation.
                            hit.Point.X.RawValue = ((lContact.X.RawValue * rotCos) >> 16) - ((lContact.Y.RawValue * rotSin) >> 16) + b->Narrow.Position.X.RawValue;
                            hit.Point.Y.RawValue = ((lContact.X.RawValue * rotSin) >> 16) + ((lContact.Y.RawValue * rotCos) >> 16) + b->Narrow.Position.Y.RawValue;
                            if (computeDetailedInfo)
                            {
                                hit.Normal.X.RawValue = ((lNormal.X.RawValue * rotCos) >> 16) - ((lNormal.Y.RawValue * rotSin) >> 16);
                                hit.Normal.Y.RawValue = ((lNormal.X.RawValue * rotSin) >> 16) + ((lNormal.Y.RawValue * rotCos) >> 16);
                            }
                            return true;
                        }
                        break;
                    case Shape2DType.Polygon:

                        // Cyrus–Beck style clip against the convex polygon in its local frame.
                        // Start and end are first moved into that frame the same way as for the
                        // box.
                        var pPoly = default(PolygonPolygon.Polygon);
                        pPoly.Set(frame, b);
                        var pLocalSin       = b->Narrow.RotSin.RawValue;
                        var pLocalCos       = b->Narrow.RotCos.RawValue;
                        var polyPos        = b->Narrow.Position;
                        var pLocalStart     = default(FPVector2);
                        pLocalStart.X.RawValue = start.X.RawValue - polyPos.X.RawValue;
                        pLocalStart.Y.RawValue = start.Y.RawValue - polyPos.Y.RawValue;
                        var pLocalStartCopy = default(FPVector2);
                        pLocalStartCopy.X.RawValue = (pLocalStart.X.RawValue * pLocalCos >> 16) + (pLocalStart.Y.RawValue * pLocalSin >> 16);
                        pLocalStartCopy.Y.RawValue = (pLocalStart.Y.RawValue * pLocalCos >> 16) - (pLocalStart.X.RawValue * pLocalSin >> 16);
                        pLocalStart       = pLocalStartCopy;

                        var pLocalEnd = default(FPVector2);
                        pLocalEnd.X.RawValue = end.X.RawValue - polyPos.X.RawValue;
                        pLocalEnd.Y.RawValue = end.Y.RawValue - polyPos.Y.RawValue;
                        var pLocalEndCopy = default(FPVector2);
                        pLocalEndCopy.X.RawValue = (pLocalEnd.X.RawValue * pLocalCos >> 16) + (pLocalEnd.Y.RawValue * pLocalSin >> 16);
                        pLocalEndCopy.Y.RawValue = (pLocalEnd.Y.RawValue * pLocalCos >> 16) - (pLocalEnd.X.RawValue * pLocalSin >> 16);
                        pLocalEnd       = pLocalEndCopy;
                        // segDir is the segment's direction in the polygon frame. tEntry and tExit
                        // start at 0 and raw one, which limits any result to the segment itself.
                        var segDir        = default(FPVector2);
                        segDir.X.RawValue = (pLocalEnd.X.RawValue - pLocalStart.X.RawValue);
                        segDir.Y.RawValue = (pLocalEnd.Y.RawValue - pLocalStart.Y.RawValue);

                        var tEntry = 0L;
                        var tExit = FP.RAW_ONE;
                        var hullSeg = -1;
                        // For face j, numer = n·(v_j − start) is the start's distance inside the
                        // face and denom = n·dir is the rate of approach, so the crossing lies at
                        // numer/denom. The tests multiply instead of dividing: for denom < 0,
                        // numer < tEntry·denom is the same as numer/denom > tEntry.
                        for (var j = 0; j < pPoly.VerticesCount; j++)
                        {
                            var toVertex = default(FPVector2);
                            toVertex.X.RawValue = pPoly.Vertices[j].X.RawValue - pLocalStart.X.RawValue;
                            toVertex.Y.RawValue = pPoly.Vertices[j].Y.RawValue - pLocalStart.Y.RawValue;
                            var faceNormal = pPoly.Normals[j];
                            var numer = (faceNormal.X.RawValue * toVertex.X.RawValue >> 16) + (faceNormal.Y.RawValue * toVertex.Y.RawValue >> 16);
                            var denom = (faceNormal.X.RawValue * segDir.X.RawValue >> 16) + (faceNormal.Y.RawValue * segDir.Y.RawValue >> 16);

                            // A face parallel to the segment rejects it when the start lies
                            // outside that face (numer < 0).
                            if (denom == 0)
                            {
                                if (numer < 0)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // An entering face (denom < 0) that moves tEntry later becomes the
                                // hit face. A leaving face (denom > 0) can only pull tExit
                                // earlier.
                                if (denom < 0 && numer < ((tEntry * denom) >> 16))
                                {
                                    tEntry = (numer << 16) / denom;
                                    hullSeg = j;
                                }
                                else if (denom > 0 && numer < ((tExit * denom) >> 16))
                                {
                                    tExit = (numer << 16) / denom;
                                }
                            }
                            // Once the exit comes before the entry, the segment misses and the
                            // loop stops early.
                            if (tExit < tEntry)
                            {
                                return false;
                            }
                        }
                        // hullSeg stays -1 when no entering face moved tEntry, as happens when the
                        // start lies inside the polygon, so such segments report no hit.
                        if (hullSeg >= 0 && tEntry >= 0 && tEntry <= FP.RAW_ONE)
                        {
                            hit._staticColliderIndex = b->StaticColliderIndex;
                            if (hit._staticColliderIndex < 0)
                            {
                                hit._entity = b->Ref;
                            }
                            else
                            {
                                hit._mapGuid = mapGuid;
                            }
                            hit.ShapeUserTag   = aPtr->UserTag;
                            hit.IsTrigger      = b->Collider->IsTrigger;
                            // The point is interpolated in world space between start and end using
                            // tEntry, which gives the same point as in the polygon frame. For
                            // example, start (0, 0), end (4, 0) and tEntry 0.25 give (1, 0).
                            hit.Point.X.RawValue = start.X.RawValue + ((((end.X.RawValue - start.X.RawValue) * tEntry)) >> 16);
                            hit.Point.Y.RawValue = start.Y.RawValue + ((((end.Y.RawValue - start.Y.RawValue) * tEntry)) >> 16);
                            hit.CastDistanceNormalized.RawValue = tEntry;
                            if (computeDetailedInfo)
                            {
                                // The hit normal is the entering face's normal turned into world
                                // space.
                                var norm = pPoly.Normals[hullSeg];
                                hit.Normal.X.RawValue = (norm.X.RawValue * pLocalCos >> 16) - ((norm.Y.RawValue * pLocalSin) >> 16);
                                hit.Normal.Y.RawValue = (norm.X.RawValue * pLocalSin >> 16) + ((norm.Y.RawValue * pLocalCos) >> 16);
                            }
                            return true;
                        }
                        break;
                    case Shape2DType.Edge:
                        // The edge is a segment centred on the entry position along its rotation's
                        // direction (cos, sin), reaching Extent to each side. eV1 is that unit
                        // direction and eV2 the half-length vector. Extent 2 at rotation 0 gives
                        // ends at position − (2, 0) and position + (2, 0).
                        Assert.Check(aPtr->Edge.Extent.RawValue > 0);
                        var eRotSin = b->Narrow.RotSin.RawValue;
                        var eRotCos = b->Narrow.RotCos.RawValue;
                        var eV1     = default(FPVector2);
                        eV1.X.RawValue = (FP.RAW_ONE * eRotCos) >> 16;
                        eV1.Y.RawValue = (FP.RAW_ONE * eRotSin) >> 16;
                        var eV2      = default(FPVector2);
                        eV2.X.RawValue = (eV1.X.RawValue * aPtr->Edge.Extent.RawValue) >> 16;
                        eV2.Y.RawValue = (eV1.Y.RawValue * aPtr->Edge.Extent.RawValue) >> 16;
                        var eP1 = default(FPVector2);
                        eP1.X.RawValue = b->Narrow.Position.X.RawValue - eV2.X.RawValue;
                        eP1.Y.RawValue = b->Narrow.Position.Y.RawValue - eV2.Y.RawValue;
                        var eP2  = default(FPVector2);
                        eP2.X.RawValue = b->Narrow.Position.X.RawValue + eV2.X.RawValue;
                        eP2.Y.RawValue = b->Narrow.Position.Y.RawValue + eV2.Y.RawValue;
                        // The segment helper writes the crossing point into the hit, and its last
                        // output gives the fraction along the cast segment.
                        if (FPCollision.LineIntersectsLine(start, end, eP1, eP2, out hit.Point, out var fnormDist, out hit.CastDistanceNormalized))
                        {
                            hit._staticColliderIndex = b->StaticColliderIndex;
                            if (hit._staticColliderIndex < 0)
                            {
                                hit._entity = b->Ref;
                            }
                            else
                            {
                                hit._mapGuid = mapGuid;
                            }
                            hit.ShapeUserTag = aPtr->UserTag;
                            hit.IsTrigger    = b->Collider->IsTrigger;
                            if (computeDetailedInfo)
                            {
                                // The normal is the edge direction turned by +90°, (−sin, cos),
                                // and flipped when it points along the cast so that it faces back
                                // toward the start. For a horizontal edge and an upward cast, (0,
                                // 1) becomes (0, −1).
                                hit.Normal.X.RawValue = -eV1.Y.RawValue;
                                hit.Normal.Y.RawValue = eV1.X.RawValue;
                                FP dot;
                                dot.RawValue = ((end.X.RawValue - start.X.RawValue) * hit.Normal.X.RawValue >> 16) + ((end.Y.RawValue - start.Y.RawValue) * hit.Normal.Y.RawValue >> 16);
                                if (dot.RawValue > 0)
                                {
                                    hit.Normal.X.RawValue = -hit.Normal.X.RawValue;
                                    hit.Normal.Y.RawValue = -hit.Normal.Y.RawValue;
                                }
                            }
                            return true;
                        }
                        break;
                    // Compound entries are not tested here and give no hit.
                    case Shape2DType.Compound:
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Separating-axis test for two oriented boxes. Each box is tested in the other's local
        /// frame. The axis of least overlap becomes the normal, and corners of one box lying inside
        /// the other become contact points, at most two.
        /// </summary>
        public static class BoxBox
        {
            /// <summary>
            /// One contact record in the stack buffer: the int flag sits at offset 0, the point at
            /// byte offset 8, and Check asserts a record size of 24 bytes. flipped is 1 when the
            /// point is in B's local frame and 0 for A's.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            struct LocalsContact
            {
                [FieldOffset(0)] public int        flipped;
                [FieldOffset(8)] public FPVector2 point;
            }
            /// <summary>
            /// State shared by Project and FindContactPoint during one Check. It holds the least
            /// overlap found so far, its axis, how many contact records are filled, whether that
            /// axis came from the pass with the boxes' roles swapped, and the record buffer.
            /// </summary>
            struct Locals
            {
                public FP         penetration;
                public FPVector2  contactNormal;
                public int         contactSize;
                public bool        flipped;
                public unsafe byte* contacts;
            }
            /// <summary>
            /// Four corners of a box. Set makes them axis-aligned around the origin, and ChangeBase
            /// later rotates and moves them, while Min and Max still return LL and UR.
            /// </summary>
            public struct OOBB
            {
                public FPVector2 UL;
                public FPVector2 LL;
                public FPVector2 UR;
                public FPVector2 LR;

                public FPVector2 Min => LL;
                public FPVector2 Max => UR;

                /// <summary>
                /// Inclusive bounds test, which is only meaningful while the corners are
                /// axis-aligned, as they are right after Set.
                /// </summary>
                public bool        InsideLocal(FPVector2 point) =>  LL.X.RawValue <= point.X.RawValue && point.X.RawValue <= UR.X.RawValue && LL.Y.RawValue <= point.Y.RawValue && point.Y.RawValue <= UR.Y.RawValue;
                /// <summary>
                /// Picks the outward normal of the side nearest to the point, trying top, bottom,
                /// left, then right. A later side wins only if strictly nearer, so ties keep the
                /// earlier one. With extents (2, 1), the point (1.5, 0) is 1 from top and bottom,
                /// 3.5 from the left and 0.5 from the right, which gives Right.
                /// </summary>
                internal FPVector2 NormalFromClosestFace(FPVector2 point)
                {
                    var normal = FPVector2.Up;
                    var minDist = Math.Abs(point.Y.RawValue - UR.Y.RawValue);
                    var dist = Math.Abs(point.Y.RawValue - LL.Y.RawValue);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        normal = FPVector2.Down;
                    }
                    
                    dist = Math.Abs(point.X.RawValue - LL.X.RawValue);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        normal = FPVector2.Left;
                    }
                    
                    dist = Math.Abs(point.X.RawValue - UR.X.RawValue);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        normal = FPVector2.Right;
                    }
                    
                    return normal;
                }
                
                /// <summary>
                /// Fills the corners of the box spanning -extents to +extents. With extents (2, 1)
                /// this gives LL (-2, -1), LR (2, -1), UR (2, 1) and UL (-2, 1). The chained
                /// assignments first copy min or extents and then overwrite one coordinate.
                /// </summary>
                public  void Set(FPVector2 extents)
                {
                    var min = default(FPVector2);
                    min.X.RawValue    = -extents.X.RawValue;
                    min.Y.RawValue    = -extents.Y.RawValue;
                    LR = UL = (LL = min);
                    LR.X = extents.X;
                    UR = (UL = extents);
                    UL.X = min.X;
                }
            }

            /// <summary>
            /// Returns whether the boxes overlap. Normal, penetration and up to two contacts are
            /// written only for a detailed manifold.
            /// </summary>
            public static unsafe bool Check(CollisionManifoldInfo2D* mInfo, bool detailedManifold)
            {
                // The assert keeps LocalsContact in step with the 24-byte stride used when the
                // buffer is indexed as records.
                Assert.Check(sizeof(LocalsContact) == 24);
                var M     = mInfo->Manifold;
                var entryA  = mInfo->EntryA;
                var entryB  = mInfo->EntryB;
                // The buffer has room for four 24-byte records. It is zeroed so every flag starts
                // at 0 and an unfilled first record holds the point (0, 0).
                var contactsBuffer    = stackalloc byte[2 * 2 * 24];
                for (var  i = 0; i < 2 * 2 * 24; i++)
                {
                    contactsBuffer[i] = 0;
                }

                // Starting the penetration at FP.MaxValue lets the first overlapping axis become
                // the best one.
                var locals = new Locals
                {
                    penetration = FP.MaxValue
                    , contacts    = contactsBuffer
                };

                if (Collision(&locals, entryA, entryB))
                {
                    // fill contact manifold
                    if (detailedManifold)
                    {
                        // Collision always leaves at least one record. If no corner was inside,
                        // that first record is the zeroed one, which the transform loop has turned
                        // into A's position.
                        var ptr = (LocalsContact*)locals.contacts;
                        M->Penetration = locals.penetration;
                        M->Normal      = locals.contactNormal;
                        CollisionManifold2D.AddContactPoint(M, ref ptr->point);
                        if (locals.contactSize > 1)
                        {
                            CollisionManifold2D.AddContactPoint(M, ref ptr[1].point);
                        }
                        Assert.Check(M->ContactPointsCount > 0);
                        Assert.Check(M->Penetration.RawValue >= 0);
                    }

                    return true;
                }

                return false;
            }
            /// <summary>
            /// Tests A's two axes with B expressed in A's frame, then B's axes with A in B's frame,
            /// and a gap in either pass ends the test. The narrow data is copied first for the
            /// world transforms that follow.
            /// </summary>
            static unsafe bool Collision(Locals* locals, Entry2D* A, Entry2D* B)
            {
                NarrowData2D aNarrow = A->Narrow;
                NarrowData2D bNarrow = B->Narrow;

                if (!CollideOrdered(locals, A, B, false))
                {
                    return false;
                }

                if (!CollideOrdered(locals, B, A, true))
                {
                    return false;
                }

                // When no corner lies inside either box, one contact is forced (A's position, see
                // Check). The normal is rebuilt from the offset between centres, keeping only the
                // coordinate on which the chosen axis is non-zero.
                if (locals->contactSize == 0)
                {
                    locals->contactSize++;

                    // get normal from positions
                    var d = default(FPVector2);

                    d.X.RawValue = -aNarrow.Position.X.RawValue + bNarrow.Position.X.RawValue;
                    d.Y.RawValue = -aNarrow.Position.Y.RawValue + bNarrow.Position.Y.RawValue;

                    if (locals->contactNormal.X == 0) d.X.RawValue = 0;
                    if (locals->contactNormal.Y == 0) d.Y.RawValue = 0;

                    locals->contactNormal = d.Normalized;
                }

                // Each record is moved from the frame it was found in to world space: flipped
                // records use B's rotation and position, the others use A's.
                for (var i = 0; i < locals->contactSize; i++)
                {
                    var ptr = (LocalsContact*)locals->contacts;
                    if (ptr[i].flipped == 1)
                    {
                        var rPt = FPVector2.Rotate(ptr[i].point, bNarrow.RotSin, bNarrow.RotCos);
                        var translated = default(FPVector2);

                        translated.X.RawValue = rPt.X.RawValue + bNarrow.Position.X.RawValue;
                        translated.Y.RawValue = rPt.Y.RawValue + bNarrow.Position.Y.RawValue;

                        ptr[i].point = translated;
                    }
                    else
                    {
                        var rPt = FPVector2.Rotate(ptr[i].point, aNarrow.RotSin, aNarrow.RotCos);
                        var translated = default(FPVector2);

                        translated.X.RawValue = rPt.X.RawValue + aNarrow.Position.X.RawValue;
                        translated.Y.RawValue = rPt.Y.RawValue + aNarrow.Position.Y.RawValue;

                        ptr[i].point = translated;
                    }
                }

                // The axis is still in the frame of the box that supplied it and is not yet unit
                // length, so it is rotated with that box and normalised. It is negated when it
                // came from the swapped pass, so both passes point the same way between the boxes.
                if (locals->flipped)
                {
                    locals->contactNormal = -FPVector2.Rotate(locals->contactNormal, bNarrow.RotSin, bNarrow.RotCos).Normalized;
                }
                else
                {
                    locals->contactNormal = FPVector2.Rotate(locals->contactNormal, aNarrow.RotSin, aNarrow.RotCos).Normalized;
                }

                return true;
            }
            /// <summary>
            /// In its own frame A is axis-aligned at the origin, so its edge vectors UR − UL =
            /// (2·ext.x, 0) and UL − LL = (0, 2·ext.y) are the two test axes. B's corners are
            /// brought into that frame. After both axes overlap, B's corners inside A are added as
            /// contact candidates, tagged with the pass.
            /// </summary>
            static unsafe bool CollideOrdered(Locals* locals, Entry2D* A, Entry2D* B, bool flipped)
            {
                var aShape = new OOBB();
                aShape.Set((A->Shape)->Box.Extents);

                var bShape = new OOBB();
                ChangeBase(&bShape, A, B);

                if (!Project(locals, aShape.UR - aShape.UL, &bShape, flipped))
                {
                    return false;
                }

                if (!Project(locals, aShape.UL - aShape.LL, &bShape, flipped))
                {
                    return false;
                }

                FindContactPoint(locals, &aShape, &bShape, (flipped) ? 1 : 0);
                return true;
            }
            /// <summary>
            /// Builds the target's corners in the reference's frame. It rotates them by the
            /// target's rotation, adds the offset between the centres, then rotates by the inverse
            /// of the reference rotation (negated sine). Two unrotated boxes with extents (1, 1),
            /// the target 3 units right of the reference, give corners spanning x 2..4 and y −1..1.
            /// </summary>
            static unsafe void ChangeBase(OOBB* bShape, Entry2D* reference, Entry2D* target)
            {
                bShape->Set((target->Shape)->Box.Extents);

                var rotSin = target->Narrow.RotSin;
                var rotCos = target->Narrow.RotCos;

                bShape->UL = FPVector2.Rotate(bShape->UL, rotSin, rotCos);
                bShape->UR = FPVector2.Rotate(bShape->UR, rotSin, rotCos);
                bShape->LL = FPVector2.Rotate(bShape->LL, rotSin, rotCos);
                bShape->LR = FPVector2.Rotate(bShape->LR, rotSin, rotCos);

                var offset = default(FPVector2);
                offset.X.RawValue = (target->Narrow.Position.X.RawValue - reference->Narrow.Position.X.RawValue);
                offset.Y.RawValue = (target->Narrow.Position.Y.RawValue - reference->Narrow.Position.Y.RawValue);
                
                var newUl = default(FPVector2);
                newUl.X.RawValue = (bShape->UL.X.RawValue + offset.X.RawValue);
                newUl.Y.RawValue = (bShape->UL.Y.RawValue + offset.Y.RawValue);
                
                var newUr = default(FPVector2);
                newUr.X.RawValue = (bShape->UR.X.RawValue + offset.X.RawValue);
                newUr.Y.RawValue = (bShape->UR.Y.RawValue + offset.Y.RawValue);
                
                var newLl = default(FPVector2);
                newLl.X.RawValue = (bShape->LL.X.RawValue + offset.X.RawValue);
                newLl.Y.RawValue = (bShape->LL.Y.RawValue + offset.Y.RawValue);
                
                var newLr = default(FPVector2);
                newLr.X.RawValue = (bShape->LR.X.RawValue + offset.X.RawValue);
                newLr.Y.RawValue = (bShape->LR.Y.RawValue + offset.Y.RawValue);

                var sin = -reference->Narrow.RotSin;
                var cos    = reference->Narrow.RotCos;

                bShape->UL = FPVector2.Rotate(newUl, sin, cos);
                bShape->UR = FPVector2.Rotate(newUr, sin, cos);
                bShape->LL = FPVector2.Rotate(newLl, sin, cos);
                bShape->LR = FPVector2.Rotate(newLr, sin, cos);
            }
            /// <summary>
            /// 1) Projects both shapes being tested against a axis
            /// 2) Check if projection of shape A overlaps with shape B
            /// </summary>
            static unsafe bool Project(Locals* locals, FPVector2 axis, OOBB* other, bool flipped)
            {
                // Because the axis has one zero component, half and max become A's extent along
                // it, −ext and +ext. For axis (2, 0) they are −1 and 1.
                var half = new FP
                {
                    RawValue = Math.Min(-axis.X.RawValue / 2, -axis.Y.RawValue / 2)
                };

                var max = new FP
                {
                    RawValue = Math.Max(axis.X.RawValue / 2, axis.Y.RawValue / 2)
                };

                var min = FP.MaxValue;
                var p1  = FP.MinValue;

                // A vertical axis (zero X) compares Y coordinates, otherwise X is compared. min
                // and p1 become B's lowest and highest corner coordinate along that axis.
                if (axis.X == FP._0)
                {
                    min.RawValue = Math.Min(
                         Math.Min(other->LL.Y.RawValue, other->UL.Y.RawValue), 
                         Math.Min(other->UR.Y.RawValue, other->LR.Y.RawValue));
                    p1.RawValue = Math.Max(
                        Math.Max(other->LL.Y.RawValue, other->UL.Y.RawValue), 
                        Math.Max(other->UR.Y.RawValue, other->LR.Y.RawValue));
                }
                else
                {
                    min.RawValue = Math.Min(
                        Math.Min(other->LL.X.RawValue, other->UL.X.RawValue),
                        Math.Min(other->UR.X.RawValue, other->LR.X.RawValue));
                    p1.RawValue = Math.Max(
                        Math.Max(other->LL.X.RawValue, other->UL.X.RawValue),
                        Math.Max(other->UR.X.RawValue, other->LR.X.RawValue));
                }

                // The intervals overlap when B's low end is at most A's high end and B's high end
                // is at least A's low end, so touching counts as overlap.
                if (min.RawValue <= max.RawValue && p1.RawValue >= half.RawValue)
                {
                    // The overlap is the smaller of the two ways out. For A spanning −1..1 and B
                    // spanning 0.5..2.5, it is min(1 − 0.5, 2.5 + 1) = 0.5.
                    var p = Math.Min(max.RawValue - min.RawValue, p1.RawValue - half.RawValue);
                    // overlap
                    if (p < locals->penetration.RawValue)
                    {
                        // Reached only for a strictly smaller overlap, so ties keep the earlier
                        // axis. The axis is stored unnormalised and is reversed when B's high end
                        // does not pass A's high end.
                        locals->flipped       = flipped;
                        locals->contactNormal = axis;

                        if (p1.RawValue < max.RawValue)
                        {
                            locals->contactNormal = -axis;
                        }
                        locals->penetration.RawValue = p;
                    }

                    return true;
                }

                return false;
            }
            /// <summary>
            /// Appends B's corners that lie inside A, trying LL, UR, UL and LR in that order, and
            /// stops once two records exist. Across both passes the total stays at two or fewer, so
            /// the second pass adds nothing if the first already found two.
            /// </summary>
            static unsafe void FindContactPoint(Locals* locals, OOBB* a, OOBB* b, int flipped)
            {
                var ptr = (LocalsContact*)locals->contacts;

                if (locals->contactSize > 1) return;

                if (Inside(b->LL, a))
                {
                    ptr[locals->contactSize].point     = b->LL;
                    ptr[locals->contactSize++].flipped = flipped;
                }

                if (locals->contactSize > 1) return;

                if (Inside(b->UR, a))
                {
                    ptr[locals->contactSize].point     = b->UR;
                    ptr[locals->contactSize++].flipped = flipped;
                }

                if (locals->contactSize > 1) return;

                if (Inside(b->UL, a))
                {
                    ptr[locals->contactSize].point     = b->UL;
                    ptr[locals->contactSize++].flipped = flipped;
                }

                if (locals->contactSize > 1) return;

                if (Inside(b->LR, a))
                {
                    ptr[locals->contactSize].point     = b->LR;
                    ptr[locals->contactSize++].flipped = flipped;
                }
            }
            /// <summary>
            /// Inclusive test against LL and UR, used only with the axis-aligned shape built by
            /// Set.
            /// </summary>
            static unsafe bool Inside(FPVector2 point, OOBB* shape)
            {
                return shape->Min.X.RawValue <= point.X.RawValue && point.X.RawValue <= shape->Max.X.RawValue && shape->Min.Y.RawValue <= point.Y.RawValue && point.Y.RawValue <= shape->Max.Y.RawValue;
            }
        }

        /// <summary>
        /// Box-versus-circle test with the box as EntryA and the circle as EntryB. The normal
        /// points out of the box toward the circle.
        /// </summary>
        public static class BoxCircle
        {
            public static unsafe bool Check(CollisionManifoldInfo2D* mInfo, bool detailedManifold)
            {
                var inManifold = mInfo->Manifold;
                var box          = mInfo->EntryA;
                var circle       = mInfo->EntryB;
                Assert.Check(box->Shape->_type == Shape2DType.Box);
                Assert.Check(circle->Shape->_type == Shape2DType.Circle);
                var boxNarrow = box->Narrow;
                var cirNarrow = circle->Narrow;
                var boxExts       = box->Shape->Box.Extents;
                // Quick reject using the box's broad radius: the squared centre distance is
                // compared with (broad radius + circle radius)², each square shifted separately. A
                // broad radius of 1.5, a circle radius of 0.5 and centres 2 apart give 4 ≥ 4, so
                // exactly touching bounds already reject.
                var broadRadius   = box->Shape->BroadRadius.RawValue;
                var distanceSquare = cirNarrow.Position.X.RawValue - boxNarrow.Position.X.RawValue;
                distanceSquare *= distanceSquare;

                var temp = cirNarrow.Position.Y.RawValue - boxNarrow.Position.Y.RawValue;
                temp *= temp;

                distanceSquare = (distanceSquare >> 16) + (temp >> 16);

                var circleRadius = circle->Shape->Circle.Radius;
                var sum    = circleRadius.RawValue + broadRadius;
                if (distanceSquare >= (sum * sum >> 16))
                {
                    return false;
                }

                // The circle centre is moved into the box frame with the inverse rotation, where
                // the box spans −extents to +extents.
                var local = default(FPVector2);
                local.X.RawValue = cirNarrow.Position.X.RawValue - boxNarrow.Position.X.RawValue;
                local.Y.RawValue = cirNarrow.Position.Y.RawValue - boxNarrow.Position.Y.RawValue;

                var rotated = default(FPVector2);
                rotated.X.RawValue = ((local.X.RawValue * boxNarrow.RotCos.RawValue) >> 16) + ((local.Y.RawValue * boxNarrow.RotSin.RawValue) >> 16);
                rotated.Y.RawValue = ((local.Y.RawValue * boxNarrow.RotCos.RawValue) >> 16) - ((local.X.RawValue * boxNarrow.RotSin.RawValue) >> 16);
                local = rotated;

                var ooBox = default(NarrowChecks.BoxBox.OOBB);
                ooBox.Set(boxExts);
                // A centre inside the box takes its nearest side as the normal. The two negations
                // cancel, so the stored normal is that side's outward direction in world space.
                // Penetration is set to the whole circle radius, and the contact sits 1/256 of a
                // unit from the circle centre, against the normal.
                if (ooBox.InsideLocal(local))
                {
                    if (detailedManifold)
                    {
                        var contactNormal = ooBox.NormalFromClosestFace(local);
                        
                        contactNormal.X.RawValue = -contactNormal.X.RawValue;
                        contactNormal.Y.RawValue = -contactNormal.Y.RawValue;

                        inManifold->Penetration = circleRadius;
                        inManifold->Normal      = -FPVector2.Rotate(contactNormal, boxNarrow.RotSin, boxNarrow.RotCos );
                        var fromCen = default(FPVector2);
                        fromCen.X.RawValue = cirNarrow.Position.X.RawValue - (inManifold->Normal.X.RawValue >> 8);
                        fromCen.Y.RawValue = cirNarrow.Position.Y.RawValue - (inManifold->Normal.Y.RawValue >> 8);
                        CollisionManifold2D.AddContactPoint(inManifold, ref fromCen);
                    }
                    return true;
                }

                // Clamping the local centre into the box gives the box's closest point. The circle
                // touches when that point is within the radius, and exactly equal still counts.
                var closestPointOnBoxLocalSpace = FPVector2.Clamp(local, -boxExts, boxExts);

                if (FPVector2.DistanceSquared(closestPointOnBoxLocalSpace, local).RawValue > circleRadius.RawValue * circleRadius.RawValue >> 16)
                {
                    return false;
                }

                // The vector from the centre to the closest point is normalised and its length
                // kept. Penetration is the radius minus that length, and it is written even
                // without a detailed manifold. For a box at the origin with extents (1, 1) and a
                // circle at (1.5, 0) with radius 1: closest (1, 0), length 0.5, penetration 0.5,
                // normal (1, 0), contact (1, 0).
                var cir3PosToClosestPointSubLocalPos = default(FPVector2);
                cir3PosToClosestPointSubLocalPos.X.RawValue = closestPointOnBoxLocalSpace.X.RawValue - local.X.RawValue;
                cir3PosToClosestPointSubLocalPos.Y.RawValue = closestPointOnBoxLocalSpace.Y.RawValue - local.Y.RawValue;
                FP distance;
                cir3PosToClosestPointSubLocalPos          = FPVector2.Normalize(cir3PosToClosestPointSubLocalPos, out distance);
                inManifold->Penetration.RawValue = circleRadius.RawValue - distance.RawValue;
                if (inManifold->Penetration.RawValue < 0)
                {
                    return false;
                }
                cir3PosToClosestPointSubLocalPos = FPVector2.Rotate(cir3PosToClosestPointSubLocalPos, boxNarrow.RotSin, boxNarrow.RotCos);
                
                if (detailedManifold)
                {
                    // The closest point goes back to world space as the single contact. The normal
                    // is the negated world vector, pointing from the box surface toward the circle
                    // centre.
                    var closestPointGlobal = FPVector2.Rotate(closestPointOnBoxLocalSpace, boxNarrow.RotSin, boxNarrow.RotCos);
                    var globalContact      = default(FPVector2);
                    globalContact.X.RawValue                        = boxNarrow.Position.X.RawValue + closestPointGlobal.X.RawValue;
                    globalContact.Y.RawValue                        = boxNarrow.Position.Y.RawValue + closestPointGlobal.Y.RawValue;
                    CollisionManifold2D.AddContactPoint(inManifold, ref globalContact);
                    inManifold->Normal = -cir3PosToClosestPointSubLocalPos;
                    Assert.Check(inManifold->ContactPointsCount > 0);
                }
                return true;
            }
        }

        /// <summary>
        /// Box-versus-edge test with the box as EntryA and the edge as EntryB, worked out in the
        /// box's frame where the box spans −extents to +extents.
        /// </summary>
        public static class BoxEdge
        {
            public static unsafe bool Check(CollisionManifoldInfo2D* mInfo, bool detailedManifold)
            {
                var inManifold = mInfo->Manifold;
                var box          = mInfo->EntryA;
                var edge         = mInfo->EntryB;

                Assert.Check(box->Shape->_type == Shape2DType.Box);
                Assert.Check(edge->Shape->_type == Shape2DType.Edge);
                Assert.Check(edge->Shape->Edge.Extent.RawValue > 0);
                
                var boxNarrow        = box->Narrow;
                var graphEdgeNarrow  = edge->Narrow;
                var boxExtents       = box->Shape->Box.Extents;

                // graphEdgeNormal holds the edge end at position − Extent·(cos, sin) and
                // graphEdgeEnd the end at position + Extent·(cos, sin), first in world space.
                // After the inverse box rotation below they become graphCen and graphEnd.
                var graphEdgeNormal  = FPVector2.Left * edge->Shape->Edge.Extent;
                    graphEdgeNormal  = FPVector2.Rotate(graphEdgeNormal, graphEdgeNarrow.RotSin, graphEdgeNarrow.RotCos);
                
                var graphEdgeEnd     = -graphEdgeNormal;
                
                graphEdgeNormal += graphEdgeNarrow.Position;
                graphEdgeEnd    += graphEdgeNarrow.Position;
                // Move into local space of box
                graphEdgeNormal.X.RawValue -= boxNarrow.Position.X.RawValue;
                graphEdgeNormal.Y.RawValue -= boxNarrow.Position.Y.RawValue;
                graphEdgeEnd.X.RawValue    -= boxNarrow.Position.X.RawValue;
                graphEdgeEnd.Y.RawValue    -= boxNarrow.Position.Y.RawValue;
                
                var graphCen = default(FPVector2);
                graphCen.X.RawValue = (graphEdgeNormal.X.RawValue * boxNarrow.RotCos.RawValue >> 16) + (graphEdgeNormal.Y.RawValue * boxNarrow.RotSin.RawValue >> 16);
                graphCen.Y.RawValue = (graphEdgeNormal.Y.RawValue * boxNarrow.RotCos.RawValue >> 16) - (graphEdgeNormal.X.RawValue * boxNarrow.RotSin.RawValue >> 16);
                var graphEnd = default(FPVector2);
                graphEnd.X.RawValue = (graphEdgeEnd.X.RawValue * boxNarrow.RotCos.RawValue >> 16) + (graphEdgeEnd.Y.RawValue * boxNarrow.RotSin.RawValue >> 16);
                graphEnd.Y.RawValue = (graphEdgeEnd.Y.RawValue * boxNarrow.RotCos.RawValue >> 16) - (graphEdgeEnd.X.RawValue * boxNarrow.RotSin.RawValue >> 16);

                // Clip the segment against the box slabs
                var dx      = graphEnd.X.RawValue - graphCen.X.RawValue;
                var dy      = graphEnd.Y.RawValue - graphCen.Y.RawValue;
                // Parameters t run from graphCen to graphEnd in raw scale, 0 at the start and
                // 65536 at the end. The toMin and toMax values are signed distances from the start
                // to each slab side.
                var toMinX  = -boxExtents.X.RawValue - graphCen.X.RawValue;
                var toMinY  = -boxExtents.Y.RawValue - graphCen.Y.RawValue;
                var toMaxX  = boxExtents.X.RawValue - graphCen.X.RawValue;
                var toMaxY  = boxExtents.Y.RawValue - graphCen.Y.RawValue;
                // tMin and tMax begin as wide as an int, so an axis the segment runs parallel to
                // sets no limit.
                long tMin   = int.MinValue;
                long tMax   = int.MaxValue;

                // A segment parallel to a slab misses when its start lies outside that slab.
                if (dx == 0)
                {
                    if (toMinX > 0 || toMaxX < 0)
                    {
                        return false;
                    }
                }

                if (dy == 0)
                {
                    if (toMinY > 0 || toMaxY < 0)
                    {
                        return false;
                    }
                }

                // X - axis check
                if (dx != 0)
                {
                    // These are the crossing parameters of the −ext and +ext sides. For example, a
                    // start at x −3 with dx 6 and ext.x 1 gives t1 = 2/6 ≈ 0.333 and t2 = 4/6 ≈
                    // 0.667, and the smaller one is where the segment enters the slab.
                    var t1 = (toMinX << 16) / dx;
                    var t2 = (toMaxX << 16) / dx;
                    if (t1 > t2)
                    {
                        tMin = t2;
                        tMax = t1;
                    }
                    else
                    {
                        tMin = t1;
                        tMax = t2;
                    }

                    // The interval is rejected when it is empty or when the exit lies below raw
                    // 65, barely past the start.
                    if (tMin > tMax || tMax < 65)
                    {
                        return false;
                    }
                }

                // Y - axis check
                if (dy != 0)
                {
                    var t1 = (toMinY << 16) / dy;
                    var t2 = (toMaxY << 16) / dy;
                    long near, far;
                    if (t1 > t2)
                    {
                        near = t2;
                        far  = t1;
                    }
                    else
                    {
                        near = t1;
                        far  = t2;
                    }

                    // The y slab narrows the x interval, keeping the later entry and the earlier
                    // exit.
                    if (near > tMin)
                    {
                        tMin = near;
                    }

                    if (far < tMax)
                    {
                        tMax = far;
                    }

                    if (tMin > tMax || tMax < 65)
                    {
                        return false;
                    }
                }

                // An entry past the end of the segment means the segment stops before it reaches
                // the box.
                if (tMax > FP._1.RawValue && tMin > FP._1.RawValue)
                {
                    return false;
                }

                Assert.Check(tMin <= FP._1.RawValue);
                Assert.Check(tMax >= 65);

                if (!detailedManifold)
                {
                    return true;
                }

                var contactStart = default(FPVector2);
                var contactEnd   = default(FPVector2);
                var startClamped = false;
                var endClamped   = false;

                // The contact span is the part of the segment inside the box. An entry before the
                // start means the start itself is inside, so the start is used and marked as
                // clamped.
                if (tMin >= 0)
                {
                    contactStart.X.RawValue = graphCen.X.RawValue + (dx * tMin >> 16);
                    contactStart.Y.RawValue = graphCen.Y.RawValue + (dy * tMin >> 16);
                }
                else
                {
                    startClamped = true;
                    contactStart.X.RawValue = graphCen.X.RawValue;
                    contactStart.Y.RawValue = graphCen.Y.RawValue;
                }

                // Likewise, an exit past the end means the end is inside the box, so the end point
                // is used and marked as clamped.
                if (tMax <= FP._1.RawValue)
                {
                    contactEnd.X.RawValue = graphCen.X.RawValue + (dx * tMax >> 16);
                    contactEnd.Y.RawValue = graphCen.Y.RawValue + (dy * tMax >> 16);
                }
                else
                {
                    endClamped = true;
                    contactEnd.X.RawValue = graphEnd.X.RawValue;
                    contactEnd.Y.RawValue = graphEnd.Y.RawValue;
                }

                // Normal points from the box center towards the closest point of the edge line
                var length    = FPMath.SqrtRaw((dx * dx >> 16) + (dy * dy >> 16));
                // projection = −graphCen·direction is the parameter of the foot of the
                // perpendicular from the box centre onto the line. For a start at (−2, 0.5) with
                // direction (1, 0), projection is 2, the foot is (0, 0.5) and the normal is (0,
                // 1).
                var direction = default(FPVector2);
                direction.X.RawValue = (dx << 16) / length;
                direction.Y.RawValue = (dy << 16) / length;
                var projection = (-graphCen.X.RawValue * direction.X.RawValue >> 16) + (-graphCen.Y.RawValue * direction.Y.RawValue >> 16);
                var normal     = (graphCen + direction * FP.FromRaw(projection)).Normalized;
                var separationAxis = -normal;

                // Penetration is the box's reach along the normal minus the line's distance from
                // the centre: start·separationAxis is minus that distance, and each branch adds
                // ext·|component|. For a horizontal line at y 0.5 through a box of extents (1, 1),
                // the reach is 1, the distance 0.5 and the penetration 0.5.
                long penetration;
                if (separationAxis.X.RawValue > 0)
                {
                    penetration = -toMinX * separationAxis.X.RawValue >> 16;
                }
                else
                {
                    penetration = -toMaxX * separationAxis.X.RawValue >> 16;
                }

                if (separationAxis.Y.RawValue > 0)
                {
                    penetration -= toMinY * separationAxis.Y.RawValue >> 16;
                }
                else
                {
                    penetration -= toMaxY * separationAxis.Y.RawValue >> 16;
                }

                // Segment ends inside the box can be pushed out through a box face
                if (startClamped | endClamped)
                {
                    // Each clamped end offers the distance the whole segment would slide along one
                    // axis until that end leaves through the facing side. It replaces the
                    // penetration only when strictly smaller, and the normal becomes the slide
                    // direction. With dx > 0, a clamped start leaves through +x after toMaxX, and
                    // a clamped end leaves through −x after dx − toMinX.
                    if (dx > 0)
                    {
                        if (startClamped)
                        {
                            var faceDist = toMaxX;
                            if (faceDist < penetration)
                            {
                                penetration = faceDist;
                                normal      = FPVector2.Right;
                            }
                        }

                        if (endClamped)
                        {
                            var faceDist = dx - toMinX;
                            if (faceDist < penetration)
                            {
                                penetration = faceDist;
                                normal      = FPVector2.Left;
                            }
                        }
                    }
                    else
                    {
                        if (startClamped)
                        {
                            var faceDist = -toMinX;
                            if (faceDist < penetration)
                            {
                                penetration = faceDist;
                                normal      = FPVector2.Left;
                            }
                        }

                        if (endClamped)
                        {
                            var faceDist = toMaxX - dx;
                            if (faceDist < penetration)
                            {
                                penetration = faceDist;
                                normal      = FPVector2.Right;
                            }
                        }
                    }

                    if (dy > 0)
                    {
                        if (startClamped)
                        {
                            var faceDist = toMaxY;
                            if (faceDist < penetration)
                            {
                                penetration = faceDist;
                                normal      = FPVector2.Up;
                            }
                        }

                        if (endClamped)
                        {
                            var faceDist = dy - toMinY;
                            if (faceDist < penetration)
                            {
                                penetration = faceDist;
                                normal      = FPVector2.Down;
                            }
                        }
                    }
                    else
                    {
                        if (startClamped)
                        {
                            var faceDist = -toMinY;
                            if (faceDist < penetration)
                            {
                                penetration = faceDist;
                                normal      = FPVector2.Down;
                            }
                        }

                        if (endClamped)
                        {
                            var faceDist = toMaxY - dy;
                            if (faceDist < penetration)
                            {
                                penetration = faceDist;
                                normal      = FPVector2.Up;
                            }
                        }
                    }
                }

                // A negative result means the line passes outside the box's reach along the chosen
                // normal, so there is no contact.
                if (penetration < 0)
                {
                    return false;
                }

                // Penetration, normal and both contact ends are turned back to world space, and
                // both ends are added as contacts.
                inManifold->Penetration.RawValue = penetration;
                // send it back to global
                inManifold->Normal = FPVector2.Rotate(normal, boxNarrow.RotSin, boxNarrow.RotCos);
                contactStart  = FPVector2.Rotate(contactStart, boxNarrow.RotSin, boxNarrow.RotCos);
                contactStart += boxNarrow.Position;
                contactEnd    = FPVector2.Rotate(contactEnd, boxNarrow.RotSin, boxNarrow.RotCos);
                contactEnd   += boxNarrow.Position;
                CollisionManifold2D.AddContactPoint(inManifold, ref contactStart);
                CollisionManifold2D.AddContactPoint(inManifold, ref contactEnd);

                Assert.Check(inManifold->ContactPointsCount > 0);
                Assert.Check(inManifold->Penetration.RawValue >= 0);
                
                return true;
            }
        }

        /// <summary>
        /// Circle-versus-circle test whose normal points from A's centre to B's centre.
        /// </summary>
        public static class CircleCircle
        {
             public static unsafe bool Check(CollisionManifoldInfo2D* mInfo, bool detailedManifold)
             {
                 var m = mInfo->Manifold;
                 var cirA    = mInfo->EntryA;
                 var cirB    = mInfo->EntryB;
                 
                 Assert.Check(cirA->Shape->_type == Shape2DType.Circle);
                 Assert.Check(cirB->Shape->_type == Shape2DType.Circle);
                 
                 var cirAR    = cirA->Shape->Circle.Radius;
                 var cirBR    = cirB->Shape->Circle.Radius;
                 var cirAPos  = cirA->Narrow.Position;
                 var cirBPos  = cirB->Narrow.Position;
                 
                 // The squared distance is compared with the squared sum of the radii (held in
                 // radDif). Equal values, meaning exactly touching circles, count as apart.
                 var diffX = cirBPos.X.RawValue - cirAPos.X.RawValue;
                 
                 var dpp = diffX * diffX >> 16;
                 
                 var diffY = cirBPos.Y.RawValue - cirAPos.Y.RawValue;
                 
                 dpp += (diffY * diffY) >> 16;
                 
                 var radDif = cirAR.RawValue + cirBR.RawValue;
                 if (dpp >= (radDif * radDif) >> 16)
                 {
                     return false;
                 }
                 if (detailedManifold)
                 {
                     // For centres within raw 65 of each other, a fixed normal (1, 0) is used,
                     // with A's radius as the penetration and A's centre as the contact.
                     var d = FPMath.SqrtRaw(dpp);
                     if (d <= 65)
                     {
                         m->Penetration = cirAR;
                         m->Normal.X.RawValue = FP._1.RawValue;
                         m->Normal.Y.RawValue = 0;
                         CollisionManifold2D.AddContactPoint(m, ref cirAPos);
                     }
                     else
                     {
                         // Otherwise the normal is the centre offset divided by its length, and
                         // the contact lies on A's surface along it. With A at the origin, B at
                         // (1.5, 0) and both radii 1: penetration 0.5, normal (1, 0), contact (1,
                         // 0).
                         m->Penetration.RawValue = radDif - d;
                         m->Normal.X.RawValue = (diffX << 16) / d;
                         m->Normal.Y.RawValue = (diffY << 16) / d;
                         var p = default(FPVector2);
                         p.X.RawValue = (m->Normal.X.RawValue * cirAR.RawValue >> 16) + cirAPos.X.RawValue;
                         p.Y.RawValue = (m->Normal.Y.RawValue * cirAR.RawValue >> 16) + cirAPos.Y.RawValue;
                         CollisionManifold2D.AddContactPoint(m, ref p);
                     }
                     Assert.Check(m->ContactPointsCount > 0);
                     Assert.Check(m->Penetration.RawValue >= 0);
                 }

                 return true;
             }
        }
        
        /// <summary>
        /// Circle-versus-edge test with the circle as EntryA and the edge as EntryB. The contact is
        /// the edge point nearest the centre, and the normal points from the centre toward it.
        /// </summary>
        public static class CircleEdge
        {
            public static unsafe bool Check(CollisionManifoldInfo2D* mInfo, bool detailedManifold)
            {
                var m = mInfo->Manifold;
                var cir     = mInfo->EntryA;
                var edge    = mInfo->EntryB;
                Assert.Check(cir->Shape->_type == Shape2DType.Circle);
                Assert.Check(edge->Shape->_type == Shape2DType.Edge);
                Assert.Check(edge->Shape->Edge.Extent.RawValue > 0);
                var curR      = cir->Shape->Circle.Radius;
                var curPos    = cir->Narrow.Position;
                var edgeNarrow      = edge->Narrow;
                var edgeExtent = edge->Shape->Edge.Extent;
                FPVector2 tmp;
                tmp = default;
                // p1 is the end at position − Extent·(cos, sin) and p2 the end at position +
                // Extent·(cos, sin). l below is the full length, 2·Extent.
                var p1 = FPVector2.Left * edgeExtent;
                p1 = FPVector2.Rotate(p1, edgeNarrow.RotSin, edgeNarrow.RotCos);
                var p2 = -p1;
                p1 += edgeNarrow.Position;
                p2 += edgeNarrow.Position;
                
                var diffX = curPos.X.RawValue - p1.X.RawValue;
                var diffY = curPos.Y.RawValue - p1.Y.RawValue;
                
                var l = edgeExtent.RawValue + edgeExtent.RawValue;
                var lineAngleCos = edgeNarrow.RotCos.RawValue;
                var lineAngleSin = edgeNarrow.RotSin.RawValue;
                // offset is the centre's position along the edge measured from p1, and
                // closestX/closestY is the matching point on the infinite line. An offset below 0
                // or above l makes p1 or p2 the nearest edge point.
                var offset = (lineAngleCos * diffX >> 16) + (lineAngleSin * diffY >> 16);
                var closestX = p1.X.RawValue + (lineAngleCos * offset >> 16);
                var closestY = p1.Y.RawValue + (lineAngleSin * offset >> 16);

                var difX = default(FPVector2);
                difX.X.RawValue = curPos.X.RawValue - closestX;
                difX.Y.RawValue = curPos.Y.RawValue - closestY;
                // This is the direction from the line point to the centre, and only the interior
                // case below reads it.
                difX = FPVector2.Normalize(difX);

                var d = 0L;
                if (offset < 0)
                {
                    diffX = curPos.X.RawValue - p1.X.RawValue;
                    diffY = curPos.Y.RawValue - p1.Y.RawValue;
                    d = (diffX * diffX >> 16) + (diffY * diffY >> 16);
                    d = FPMath.SqrtRaw(d);
                    // A distance equal to the radius still counts as contact. In both end cases
                    // the normal is the end minus the centre, normalised, and penetration is the
                    // radius minus the distance.
                    if (d <= curR.RawValue)
                    {
                        if (detailedManifold)
                        {
                            CollisionManifold2D.AddContactPoint(m, ref p1);
                            m->Normal.X.RawValue = -diffX;
                            m->Normal.Y.RawValue = -diffY;
                            m->Normal = FPVector2.Normalize(m->Normal);
                            m->Penetration.RawValue = curR.RawValue - d;

                            Assert.Check(m->ContactPointsCount > 0);
                            Assert.Check(m->Penetration.RawValue >= 0);
                        }

                        return true;
                    }
                    return false;
                }
                else if (offset > l)
                {
                    diffX = curPos.X.RawValue - p2.X.RawValue;
                    diffY = curPos.Y.RawValue - p2.Y.RawValue;
                    d = (diffX * diffX >> 16) + (diffY * diffY >> 16);
                    d = FPMath.SqrtRaw(d);
                    if (d <= curR.RawValue)
                    {
                        if (detailedManifold)
                        {
                            CollisionManifold2D.AddContactPoint(m, ref p2);
                            m->Normal = p2 - curPos;
                            m->Normal = FPVector2.Normalize(m->Normal);
                            m->Penetration.RawValue = curR.RawValue - d;

                            Assert.Check(m->ContactPointsCount > 0);
                            Assert.Check(m->Penetration.RawValue >= 0);
                        }

                        return true;
                    }
                    return false;
                }

                // Interior case. For an edge from (−2, 0) to (2, 0) and a circle at (1, 0.5) with
                // radius 1: offset 3 lies within 0..4, closest (1, 0), distance 0.5, penetration
                // 0.5, normal (0, −1), contact (1, 0).
                diffX = curPos.X.RawValue - closestX;
                diffY = curPos.Y.RawValue - closestY;
                d = (diffX * diffX >> 16) + (diffY * diffY >> 16);
                d = FPMath.SqrtRaw(d);
                if (d <= curR.RawValue)
                {
                    if (detailedManifold)
                    {
                        tmp.X.RawValue = closestX;
                        tmp.Y.RawValue = closestY;
                        CollisionManifold2D.AddContactPoint(m, ref tmp);
                        m->Normal = -difX;
                        m->Penetration.RawValue = curR.RawValue - d;

                        Assert.Check(m->ContactPointsCount > 0);
                        Assert.Check(m->Penetration.RawValue >= 0);
                    }

                    return true;
                }

                return false;

            }
        }
        
        /// <summary>
        /// Circle-versus-polygon test with the circle as EntryA and the polygon as EntryB, worked
        /// out in the polygon's local frame. The normal points from the circle toward the polygon.
        /// </summary>
        public static class CirclePolygon
        {
            public static unsafe bool Check(FrameThreadSafe frame, CollisionManifoldInfo2D* mInfo, bool detailedManifold)
            {
                var m    = mInfo->Manifold;
                var cir      = mInfo->EntryA;
                var poly     = mInfo->EntryB;
                
                Assert.Check(cir->Shape->_type == Shape2DType.Circle);
                Assert.Check(poly->Shape->_type == Shape2DType.Polygon);
                
                var curPos         = cir->Narrow.Position;
                var curR           = cir->Shape->Circle.Radius;
                var pPoly          = default(PolygonPolygon.Polygon );
                pPoly.Set(frame, poly);
                var difference = default(FPVector2);
                difference.X.RawValue = curPos.X.RawValue - pPoly.Position.X.RawValue;
                difference.Y.RawValue = curPos.Y.RawValue - pPoly.Position.Y.RawValue;
                // The circle centre is moved into the polygon frame with the inverse rotation,
                // which is the frame where Vertices and Normals are given.
                var localSpace = default(FPVector2);
                localSpace.X.RawValue = (difference.X.RawValue * pPoly.RotCos.RawValue >> 16) + (difference.Y.RawValue * pPoly.RotSin.RawValue >> 16);
                localSpace.Y.RawValue = (difference.Y.RawValue * pPoly.RotCos.RawValue >> 16) - (difference.X.RawValue * pPoly.RotSin.RawValue >> 16);
                var separation = FP.MinValue.RawValue;
                var faceNormal = 0;
                var vertices   = pPoly.Vertices;
                var normals    = pPoly.Normals;
                // For each face, the signed distance of the centre from the face's plane is n·(c −
                // v_i). Any face farther than the radius separates the shapes; otherwise the face
                // with the largest distance is kept.
                for (var  i      = 0; i < pPoly.VerticesCount; i++)
                {
                    var n = normals[i];
                    var localInPoly = localSpace.X.RawValue - vertices[i].X.RawValue;
                    var v = localSpace.Y.RawValue - vertices[i].Y.RawValue;
                    
                    var s = (n.X.RawValue * localInPoly >> 16) + (n.Y.RawValue * v >> 16);
                    if (s > curR.RawValue)
                    {
                        return false;
                    }
                    if (s > separation)
                    {
                        separation = s;
                        faceNormal = i;
                    }
                }
                // A largest distance below raw 65 means the centre is inside the polygon or on its
                // boundary. The normal is then the negated best-face normal in world space, the
                // contact lies one radius from the centre along it, and the penetration is the
                // whole radius.
                if (separation < 65)
                {
                    if (detailedManifold)
                    {
                        var nor = normals[faceNormal];
                        nor.X.RawValue = -nor.X.RawValue;
                        nor.Y.RawValue = -nor.Y.RawValue;
                        nor = FPVector2.Rotate(nor, pPoly.RotSin, pPoly.RotCos);
                        m->Normal = nor;
                        nor.X.RawValue = (nor.X.RawValue * curR.RawValue >> 16);
                        nor.Y.RawValue = (nor.Y.RawValue * curR.RawValue >> 16);
                        nor.X.RawValue += curPos.X.RawValue;
                        nor.Y.RawValue += curPos.Y.RawValue;
                        CollisionManifold2D.AddContactPoint(m, ref nor);
                        m->Penetration = curR;

                        Assert.Check(m->ContactPointsCount > 0);
                        Assert.Check(m->Penetration.RawValue >= 0);
                    }

                    return true;
                }
                
                // The best face runs from vertex faceNormal to the next vertex. d ≤ 0 means the
                // centre lies beyond v1's end of that face, and dist ≤ 0 means it lies beyond v2's
                // end, in which case the nearest feature is that vertex.
                var v1     = pPoly.Vertices[faceNormal];
                var v2  = pPoly.Vertices[(faceNormal + 1) % pPoly.VerticesCount];
                var cx     = localSpace.X.RawValue - v1.X.RawValue;
                var cy     = localSpace.Y.RawValue - v1.Y.RawValue;
                var ex     = v2.X.RawValue - v1.X.RawValue;
                var ey     = v2.Y.RawValue - v1.Y.RawValue;
                var d      = (cx * ex >> 16) + (cy * ey >> 16);

                var az     = localSpace.X.RawValue - v2.X.RawValue;
                var zx     = localSpace.Y.RawValue - v2.Y.RawValue;
                var yz     = v1.X.RawValue - v2.X.RawValue;
                var zy     = v1.Y.RawValue - v2.Y.RawValue;
                var dist   = (az * yz >> 16) + (zx * zy >> 16);

                var rSq    = curR.RawValue * curR.RawValue >> 16;
                if (d <= 0)
                {
                    // Vertex region at v1: contact needs the centre within the radius of v1. The
                    // normal runs from the centre to v1 in world space, and v1 itself is the
                    // contact.
                    if (FPVector2.DistanceSquared(localSpace, v1).RawValue > rSq)
                    {
                        return false;
                    }
                    if (detailedManifold)
                    {
                        var cp = default(FPVector2);
                        cp.X.RawValue = v1.X.RawValue - localSpace.X.RawValue;
                        cp.Y.RawValue = v1.Y.RawValue - localSpace.Y.RawValue;
                        m->Normal = FPVector2.Normalize(FPVector2.Rotate(cp, pPoly.RotSin, pPoly.RotCos));
                        cp = FPVector2.Rotate(v1, pPoly.RotSin, pPoly.RotCos);
                        cp.X.RawValue += pPoly.Position.X.RawValue;
                        cp.Y.RawValue += pPoly.Position.Y.RawValue;
                        CollisionManifold2D.AddContactPoint(m, ref cp);
                        m->Penetration.RawValue = curR.RawValue - separation;
                        
                        Assert.Check(m->ContactPointsCount > 0);
                        Assert.Check(m->Penetration.RawValue >= 0);
                    }

                    return true;
                }
                
                if (dist <= 0)
                {
                    // The same vertex test for the other end of the face, with v2.
                    if (FPVector2.DistanceSquared(localSpace, v2).RawValue > rSq)
                    {
                        return false;
                    }

                    if (detailedManifold)
                    {
                        var cp = FPVector2.Rotate(v2, pPoly.RotSin, pPoly.RotCos);
                        cp.X.RawValue += pPoly.Position.X.RawValue;
                        cp.Y.RawValue += pPoly.Position.Y.RawValue;
                        CollisionManifold2D.AddContactPoint(m, ref cp);
                        var w = default(FPVector2);
                        w.X.RawValue = v2.X.RawValue - localSpace.X.RawValue;
                        w.Y.RawValue = v2.Y.RawValue - localSpace.Y.RawValue;
                        m->Normal = FPVector2.Normalize(FPVector2.Rotate(w, pPoly.RotSin, pPoly.RotCos));
                        m->Penetration.RawValue = curR.RawValue - separation;

                        Assert.Check(m->ContactPointsCount > 0);
                        Assert.Check(m->Penetration.RawValue >= 0);
                    }

                    return true;
                }
                
                // Face region: the normal is the negated face normal in world space, and the
                // contact is the centre moved by separation along it, which is the foot of the
                // centre on the face. For a face at x 1 with normal (1, 0), a centre at (1.5, 0)
                // and radius 1: separation 0.5, normal (−1, 0), contact (1, 0), penetration 0.5.
                var fN = pPoly.Normals[faceNormal];
                var helper = default(FPVector2);
                helper.X.RawValue = localSpace.X.RawValue - v1.X.RawValue;
                helper.Y.RawValue = localSpace.Y.RawValue - v1.Y.RawValue;
                var helper2 = (helper.X.RawValue * fN.X.RawValue >> 16) + (helper.Y.RawValue * fN.Y.RawValue >> 16);

                if (helper2 > curR.RawValue)
                {
                    return false;
                }
                if (detailedManifold)
                {
                    m->Normal.X.RawValue = - fN.X.RawValue;
                    m->Normal.Y.RawValue = - fN.Y.RawValue;
                    m->Normal = FPVector2.Rotate(m->Normal, pPoly.RotSin, pPoly.RotCos);
                    var cp = default(FPVector2);
                    cp.X.RawValue = (m->Normal.X.RawValue * separation >> 16) + curPos.X.RawValue;
                    cp.Y.RawValue = (m->Normal.Y.RawValue * separation >> 16) + curPos.Y.RawValue;
                    CollisionManifold2D.AddContactPoint(m, ref cp);
                    m->Penetration.RawValue = curR.RawValue - separation;

                    Assert.Check(m->ContactPointsCount > 0);
                    Assert.Check(m->Penetration.RawValue >= 0);
                }

                return true;

            }
        }
        
        /// <summary>
        /// Edge-versus-edge test in A's frame, where A lies on the x axis from −a to +a and B
        /// becomes a segment from endB1 to endB2 that must cross it.
        /// </summary>
        public static class EdgeEdge
        {
            public static unsafe bool Check(CollisionManifoldInfo2D* mInfo, bool detailedManifold)
            {
                var m    = mInfo->Manifold;
                Entry2D*  eA = mInfo->EntryA;
                Entry2D*  eB = mInfo->EntryB;
                Assert.Check(eA->Shape->_type == Shape2DType.Edge);
                Assert.Check(eA->Shape->_type == Shape2DType.Edge);
                Assert.Check(eB->Shape->_type == Shape2DType.Edge);
                var a        = eA->Shape->Edge.Extent;
                var narrowA  = eA->Narrow;
                var b        = eB->Shape->Edge.Extent;
                var narrowB  = eB->Narrow;

                // normal starts as B's direction negated, (−cos, −sin), so endB1 is B's end at −b
                // along its direction. endB1 and the direction are then moved into A's frame, and
                // endB2 is the opposite end, 2·b further on.
                var normal = default(FPVector2);
                normal.X.RawValue = -narrowB.RotCos.RawValue;
                normal.Y.RawValue = -narrowB.RotSin.RawValue;
                
                var endB1 = default(FPVector2);
                endB1.X.RawValue = (normal.X.RawValue * b.RawValue >> 16) + narrowB.Position.X.RawValue;
                endB1.Y.RawValue = (normal.Y.RawValue * b.RawValue >> 16) + narrowB.Position.Y.RawValue;
                
                endB1.X.RawValue -= narrowA.Position.X.RawValue;
                endB1.Y.RawValue -= narrowA.Position.Y.RawValue;
                
                var temp = (endB1.X.RawValue * narrowA.RotCos.RawValue >> 16) + (endB1.Y.RawValue * narrowA.RotSin.RawValue >> 16);
                var prev = (endB1.Y.RawValue * narrowA.RotCos.RawValue >> 16) - (endB1.X.RawValue * narrowA.RotSin.RawValue >> 16);
                
                endB1.X.RawValue = temp;
                endB1.Y.RawValue = prev;
                
                temp = (normal.X.RawValue * narrowA.RotCos.RawValue >> 16) + (normal.Y.RawValue * narrowA.RotSin.RawValue >> 16);
                prev = (normal.Y.RawValue * narrowA.RotCos.RawValue >> 16) - (normal.X.RawValue * narrowA.RotSin.RawValue >> 16);
                
                normal.X.RawValue = temp;
                normal.Y.RawValue = prev;

                var endB2 = default(FPVector2);
                endB2.X.RawValue = endB1.X.RawValue - (normal.X.RawValue * b.RawValue * 2 >> 16);
                endB2.Y.RawValue = endB1.Y.RawValue - (normal.Y.RawValue * b.RawValue * 2 >> 16);

                FP minX;
                FP maxX;
                if (endB1.X.RawValue < endB2.X.RawValue)
                {
                    minX.RawValue = endB1.X.RawValue;
                    maxX.RawValue = endB2.X.RawValue;
                }
                else
                {
                    minX.RawValue = endB2.X.RawValue;
                    maxX.RawValue = endB1.X.RawValue;
                }

                // There is no contact when B's x range misses A's span, when B lies along A's line
                // (both ends at y 0), or when both ends are on the same side of that line.
                if (minX.RawValue > a.RawValue || maxX.RawValue < -a.RawValue ||
                    (endB1.Y.RawValue == 0 && endB2.Y.RawValue == 0) ||
                    endB1.Y.RawValue * endB2.Y.RawValue > 0)
                {
                    return false;
                }

                // The crossing of B with A's line is endB1 moved along B until y reaches 0, and
                // projectedPoint keeps y at 0. A crossing beyond A's ends means no contact.
                prev = endB2.X.RawValue - endB1.X.RawValue;
                temp = endB2.Y.RawValue - endB1.Y.RawValue;

                var c = (prev * -endB1.Y.RawValue) / temp;

                var projectedPoint = default(FPVector2);
                projectedPoint.X.RawValue = endB1.X.RawValue + c;
                var cp = FPMath.Abs(projectedPoint.X);

                if (cp.RawValue > a.RawValue)
                {
                    return false;
                }

                if (!detailedManifold)
                    return true;
                
                // Penetration is the shorter way out across A's line, taken from whichever end of
                // B lies less far beyond it. The normal is Up or Down in A's frame.
                if (endB1.Y.RawValue > 0)
                {
                    if (endB1.Y.RawValue < -endB2.Y.RawValue)
                    {
                        m->Penetration.RawValue = endB1.Y.RawValue; 
                        m->Normal = FPVector2.Down;
                    }
                    else
                    {
                        m->Penetration.RawValue = -endB2.Y.RawValue; 
                        m->Normal = FPVector2.Up;
                    }
                }
                else
                {
                    if (-endB1.Y.RawValue < endB2.Y.RawValue)
                    {
                        m->Penetration.RawValue = -endB1.Y.RawValue; 
                        m->Normal = FPVector2.Up;
                    }
                    else
                    {
                        m->Penetration.RawValue = endB2.Y.RawValue > 0 ? endB2.Y.RawValue : 0L; 
                        m->Normal = FPVector2.Down;
                    }
                }

                // helper1 is perpendicular to B. Sliding along it past A's nearer end costs (a −
                // |x|)·|helper1.X|, and if that is cheaper it replaces the penetration, signed by
                // endB1.Y and the crossing's x. For example, with a = 2 and a vertical B of extent
                // 1 at (1, 0.3): ends (1, −0.7) and (1, 1.3), crossing x 1, penetration 0.7 Up;
                // helper1 (−1, 0) gives a cost of 1, so Up stays.
                var helper1 = default(FPVector2);
                helper1.X.RawValue = normal.Y.RawValue;
                helper1.Y.RawValue = -normal.X.RawValue;
                
                var l = (a.RawValue - cp.RawValue) * FPMath.Abs(helper1.X).RawValue >> 16;
                if (l < m->Penetration.RawValue)
                {
                    m->Penetration.RawValue = l;
                    if (endB1.Y.RawValue * projectedPoint.X.RawValue > 0)
                    {
                        m->Normal.X.RawValue = helper1.X.RawValue;
                        m->Normal.Y.RawValue = helper1.Y.RawValue;
                    }
                    else
                    {
                        m->Normal.X.RawValue = -helper1.X.RawValue;
                        m->Normal.Y.RawValue = -helper1.Y.RawValue;
                    }
                }
                
                // The crossing and the normal are turned back with A's rotation, and the crossing
                // is moved by A's position to give the single contact.
                temp = (projectedPoint.X.RawValue * narrowA.RotCos.RawValue >> 16) - (projectedPoint.Y.RawValue * narrowA.RotSin.RawValue >> 16);
                prev = (projectedPoint.X.RawValue * narrowA.RotSin.RawValue >> 16) + (projectedPoint.Y.RawValue * narrowA.RotCos.RawValue >> 16);
                projectedPoint.X.RawValue = temp + narrowA.Position.X.RawValue;
                projectedPoint.Y.RawValue = prev + narrowA.Position.Y.RawValue;
                CollisionManifold2D.AddContactPoint(m, ref projectedPoint);
                
                temp = (m->Normal.X.RawValue * narrowA.RotCos.RawValue >> 16) - (m->Normal.Y.RawValue * narrowA.RotSin.RawValue >> 16);
                prev = (m->Normal.X.RawValue * narrowA.RotSin.RawValue >> 16) + (m->Normal.Y.RawValue * narrowA.RotCos.RawValue >> 16);
                m->Normal.X.RawValue = temp;
                m->Normal.Y.RawValue = prev;
					
                Assert.Check(m->ContactPointsCount > 0);
                Assert.Check(m->Penetration.RawValue >= 0);

                return true;
            }
        }
        
        /// <summary>
        /// The polygon is always the first entry.
        /// </summary>
        public static class PolygonEdge
        {
            /// <summary>
            /// Works in the polygon's local frame, with the edge's centre and ends moved there. The
            /// edge line, lengthened past each end, is crossed with the polygon faces until two
            /// crossings on the edge become contacts, or crossings past both ends show the polygon
            /// spans the whole edge, whose ends then become the contacts. One contact means one
            /// edge end is inside and its depth is measured. With two contacts the depth comes from
            /// polygon vertices on the covered side.
            /// </summary>
            public static unsafe bool Check(FrameThreadSafe frame, CollisionManifoldInfo2D* mInfo, bool detailedManifold)
            {
                var m      = mInfo->Manifold;
                var poly       = mInfo->EntryA;
                var edge       = mInfo->EntryB;

                Assert.Check(poly->Shape->_type == Shape2DType.Polygon);
                Assert.Check(edge->Shape->_type == Shape2DType.Edge);
                Assert.Check(edge->Shape->Edge.Extent.RawValue > 0);

                var pPoly    = default(PolygonPolygon.Polygon);
                pPoly.Set(frame, poly);
                var edgeNarrow     = edge->Narrow;
                var edgeExtent     = edge->Shape->Edge.Extent;
                
                var difference = default(FPVector2);
                difference.X.RawValue = edgeNarrow.Position.X.RawValue - pPoly.Position.X.RawValue;
                difference.Y.RawValue = edgeNarrow.Position.Y.RawValue - pPoly.Position.Y.RawValue;
                var localSpace = default(FPVector2);
                localSpace.X.RawValue = (difference.X.RawValue * pPoly.RotCos.RawValue >> 16) + (difference.Y.RawValue * pPoly.RotSin.RawValue >> 16);
                localSpace.Y.RawValue = (difference.Y.RawValue * pPoly.RotCos.RawValue >> 16) - (difference.X.RawValue * pPoly.RotSin.RawValue >> 16);

                // normal is the edge's direction negated and turned into the polygon frame, so it
                // runs along the edge rather than across it. axis1 and axis2 are the edge ends at
                // centre ± Extent along it, and norm is the perpendicular to the edge.
                var normal = default(FPVector2);
                normal.X.RawValue = (-edgeNarrow.RotCos.RawValue * pPoly.RotCos.RawValue >> 16) - (edgeNarrow.RotSin.RawValue * pPoly.RotSin.RawValue >> 16);
                normal.Y.RawValue = (edgeNarrow.RotCos.RawValue * pPoly.RotSin.RawValue >> 16) - (edgeNarrow.RotSin.RawValue * pPoly.RotCos.RawValue >> 16);
                
                var axis1  = localSpace + normal * edgeExtent;
                var axis2     = localSpace - normal * edgeExtent;

                var norm    = default(FPVector2);
                norm.X = -normal.Y;
                norm.Y = normal.X;
                
                // Quick reject when both ends are outside the polygon's broad circle and the
                // segment does not cross that circle either.
                if (axis1.Magnitude > pPoly.Radius && axis2.Magnitude > pPoly.Radius && !FPCollision.LineIntersectsCircle(axis1, axis2, FPVector2.Zero, pPoly.Radius, true))
                {
                    return false;
                }

                // polyLine1 and polyLine2 extend the edge by twice the broad radius past each end,
                // which gives a line long enough to cross the polygon's boundary wherever the line
                // meets it.
                var polyLine1 = axis1 + normal * 2 * pPoly.Radius;
                var polyLine2 = axis2 - normal * 2 * pPoly.Radius;

                FPVector2 entryLoc      = default;
                FPVector2 exitLoc       = default;
                bool      entryFound    = false;
                bool      exitFound     = false;
                int       hullSegEntry  = 0;
                int       hullSegExit   = 0;
                int       edgeEntryVert = 0;
                int       edgeExitVert  = 0;

                // Face k runs between vertex k − 1 and vertex k mod count, so k from 1 to count
                // visits every face once, with the last face closing back to vertex 0.
                int       k             = 1;
                while (k <= pPoly.VerticesCount)
                {
                    var cEdge1Idx  = k      % pPoly.VerticesCount;
                    var cEdge2Idx  = cEdge1Idx > 0 ? cEdge1Idx - 1 : pPoly.VerticesCount - 1;
                    var cEdge1     = pPoly.Vertices[cEdge1Idx];
                    var cEdge2     = pPoly.Vertices[cEdge2Idx];

                    // The lengthened line is used until the first contact exists; after that only
                    // crossings on the edge itself are sought.
                    var pL1        = m->ContactPointsCount > 0 ? axis1 : polyLine1;
                    var pL2        = m->ContactPointsCount > 0 ? axis2 : polyLine2;

                    if (!FPCollision.LineIntersectsLine(cEdge1, cEdge2, pL1, pL2, out var contact, out var contactNormDist))
                    {
                        k++;
                        continue;
                    }

                    // A crossing within Extent of the edge centre, or any crossing once a contact
                    // exists, is added as a contact in world space. Without a detailed manifold
                    // the first such crossing already returns true. The first contact stores its
                    // face and that face's normal as the candidate normal; the second stores the
                    // exit face and ends the loop.
                    if (m->ContactPointsCount > 0 || (contact - localSpace).Magnitude <= edgeExtent)
                    {
                        if (!detailedManifold)
                        {
                            return true;
                        }
                        
                        var transformed =  FPVector2.Rotate(contact, pPoly.RotSin, pPoly.RotCos);
                        transformed += pPoly.Position;
                        CollisionManifold2D.AddContactPoint(m, ref transformed);
                        
                        // Save first contact edge
                        if (m->ContactPointsCount == 1)
                        {
                            entryLoc      = contact;
                            hullSegEntry  = cEdge2Idx;
                            edgeEntryVert = cEdge1Idx;
                            m->Normal     = pPoly.Normals[cEdge2Idx];
                            k++;
                            continue;
                        }

                        exitLoc       = contact;
                        hullSegExit   = cEdge2Idx;
                        edgeExitVert  = cEdge1Idx;
                        break;
                    }

                    // A crossing of the lengthened line beyond the edge's ends is not a contact,
                    // though the first one still seeds the entry data and the normal. The sign of
                    // its offset along the edge direction tells which end it lies past.
                    if (!entryFound && !exitFound)
                    {
                        entryLoc      = contact;
                        hullSegEntry  = cEdge2Idx;
                        edgeEntryVert = cEdge1Idx;
                        m->Normal     = pPoly.Normals[cEdge2Idx];
                    }
                    
                    // Front or Back contact point
                    var frontDot = FPVector2.Dot(normal, contact - localSpace);
                    if (frontDot > 0)
                    {
                        entryFound = true;
                    }
                    else
                    {
                        exitFound = true;
                    }

                    // Crossings past both ends mean the polygon spans the whole edge, so both edge
                    // ends become contacts and the loop ends.
                    if (entryFound && exitFound)
                    {
                        exitLoc       = contact;
                        hullSegExit   = cEdge2Idx;
                        edgeExitVert  = cEdge1Idx;
                        
                        var basePoint2 = FPVector2.Rotate(axis1, pPoly.RotSin, pPoly.RotCos);
                        var basePoint1 = FPVector2.Rotate(axis2, pPoly.RotSin, pPoly.RotCos);
                        basePoint2 += pPoly.Position;
                        basePoint1 += pPoly.Position;
                        
                        CollisionManifold2D.AddContactPoint(m, ref basePoint2);
                        CollisionManifold2D.AddContactPoint(m, ref basePoint1);
                        
                        break;
                    }
                    
                    k++;
                }

                // No contact at all means the edge misses the polygon.
                if (m->ContactPointsCount <= 0)
                {
                    return false;
                }
               
                // Edge only has one contact point 
                if (m->ContactPointsCount == 1)
                {
                    // Find edge end point which has positive penetration
                    var edgeDot = FPVector2.Dot(normal, m->Normal);
                    
                    // The chosen end is axis1 when the edge direction meets the entry face's
                    // normal with a negative dot, otherwise axis2. Penetration starts as that
                    // end's depth below the entry face, measured from the first crossing.
                    var edgeEndPoint    = edgeDot < 0 ? axis1 : axis2;
                    var prevNormalIdx = hullSegEntry > 0 ? hullSegEntry - 1 : pPoly.VerticesCount - 1;
                    var curFacePt     = edgeEndPoint - entryLoc;
                    m->Penetration = FPVector2.Dot( -curFacePt, m->Normal);
                    
                    var perpToNormal = default(FPVector2);
                    perpToNormal.X = -m->Normal.Y;
                    perpToNormal.Y = m->Normal.X;

                    var   penetrationOne = FPVector2.Dot(curFacePt, perpToNormal);
                    int       curFace1;
                    int       curFace2;
                    FPVector2 cFaceFar;
                    FPVector2 cEdgeFar;
                    
                    // penetrationOne is the end's offset along the entry face. Its sign picks
                    // which neighbouring face is tried next and in which order the crossing and
                    // the end are passed on.
                    if (penetrationOne > 0)
                    {
                        curFace1 = edgeEntryVert;
                        curFace2 = prevNormalIdx;
                        cFaceFar = entryLoc;
                        cEdgeFar = edgeEndPoint;
                    }
                    else
                    {
                        curFace1 = hullSegEntry;
                        curFace2 = edgeEntryVert;
                        cFaceFar = edgeEndPoint;
                        cEdgeFar = entryLoc;
                    }

                    var tNrm    = pPoly.Normals[curFace2];
                    var s     = FPVector2.Dot(pPoly.Vertices[curFace2] - edgeEndPoint, tNrm);
                    
                    // The neighbouring face's depth at the chosen end replaces the penetration and
                    // normal only when it is smaller and above zero.
                    if (s < m->Penetration && s.RawValue > 0)
                    {
                        m->Penetration = s;
                        m->Normal  = tNrm;
                    }

                    // The polygon half starting at curFace1 may also offer a depth, kept under the
                    // same smaller-and-positive rule.
                    var depth = CalculatePenetrationOnPolygonHalf(&pPoly, curFace1, curFace1, ref cFaceFar, ref cEdgeFar, ref norm, out var n2);
                    if (depth < m->Penetration && depth.RawValue > 0)
                    {
                        m->Penetration = depth;
                        m->Normal  = n2;
                    }
                    
                    // A negative final depth means no contact. Otherwise the inside end is added
                    // as the second contact in world space, and the normal is turned to world
                    // space.
                    if (m->Penetration.RawValue < 0)
                    {
                        return false;
                    }

                    edgeEndPoint = FPVector2.Rotate(edgeEndPoint, pPoly.RotSin, pPoly.RotCos);
                    edgeEndPoint.X.RawValue += pPoly.Position.X.RawValue;
                    edgeEndPoint.Y.RawValue += pPoly.Position.Y.RawValue;
                    CollisionManifold2D.AddContactPoint(m, ref edgeEndPoint);
                    m->Normal = FPVector2.Rotate(m->Normal, pPoly.RotSin, pPoly.RotCos);
                    
                    Assert.Check(m->ContactPointsCount > 0);
                    return true;
                }
                // Clip polygon to edge if it shares that same face
                if (edgeExitVert == hullSegEntry || hullSegExit == edgeEntryVert)
                {
                    // When the exit face and the entry face share a vertex, the depth is taken
                    // from that single vertex, measured from the edge line through the crossing
                    // that reaches it. The normal is the length-weighted average produced by
                    // CalculatePenetrationOnPolygonHalf.
                    FPVector2 start, end;
                    int faceVertex;
                    if (edgeExitVert == hullSegEntry)
                    {
                        start  = exitLoc;
                        end    = entryLoc;
                        faceVertex = edgeExitVert;
                    }
                    else
                    {
                        start  = entryLoc;
                        end    = exitLoc;
                        faceVertex = edgeEntryVert;
                    }
                    
                    m->Penetration     = CalculatePenetrationOnPolygonHalf(&pPoly, faceVertex, faceVertex, ref start, ref end, ref norm, out m->Normal);
                    m->Normal = FPVector2.Rotate(m->Normal, pPoly.RotSin, pPoly.RotCos);
                    
                    Assert.Check(m->ContactPointsCount > 0);
                    Assert.Check(m->Penetration.RawValue >= 0);
                    return true;
                }

                // Otherwise the polygon vertices on each side of the edge line are walked. avgNorm
                // averages the two crossed faces' normals, and dot decides which halves to try,
                // both when it lies within raw 65 of zero. The smaller depth and its normal win.
                var avgNorm = (m->Normal + pPoly.Normals[hullSegExit]).Normalized;
                var polyEdge = pPoly.Vertices[edgeExitVert] - pPoly.Vertices[hullSegExit];
                var dot      = FPVector2.Dot(polyEdge, avgNorm);
                m->Penetration   = FP.MaxValue;
                
                if (dot.RawValue > -65)
                {
                    var from = edgeExitVert;
                    var to   = hullSegEntry;
                    
                    // The end index may pass the count so the walk wraps around. With 5 vertices,
                    // a walk from 4 to 1 becomes 4 to 6 and visits vertices 4, 0 and 1.
                    if (to < from) to += pPoly.VerticesCount;
                    // Face Min
                    var p        = CalculatePenetrationOnPolygonHalf(&pPoly, from, to, ref exitLoc, ref entryLoc, ref norm, out var n);
                    if (p < m->Penetration)
                    {
                        m->Penetration = p;
                        m->Normal  = n;
                    }
                }
                
                if (dot.RawValue < 65)
                {
                    var from = (hullSegEntry + 1) % pPoly.VerticesCount;
                    var to   = hullSegExit;
                    // Face Max
                    var p        = CalculatePenetrationOnPolygonHalf(&pPoly, from, to, ref entryLoc, ref exitLoc, ref norm, out var n);
                    if (p < m->Penetration)
                    {
                        m->Penetration = p;
                        m->Normal  = n;
                    }
                }
                
                m->Normal = FPVector2.Rotate(m->Normal, pPoly.RotSin, pPoly.RotCos);

                Assert.Check(m->ContactPointsCount > 0);
                Assert.Check(m->Penetration.RawValue >= 0);
                return true;

            }
            /// <summary>
            /// Walks vertices initVertex to endVertexUnclamped, taking each index modulo the count,
            /// and returns the largest distance of a walked vertex from the line through cp1
            /// perpendicular to edgeNormal, or zero if none is deeper. avgNormal sums face normals
            /// weighted by length: the face before initVertex is weighted by its vertex's distance
            /// from cp1, and each walked face by its length, with the last face ending at cp2
            /// instead of the next vertex. The sum is then normalised.
            /// </summary>
            static unsafe FP CalculatePenetrationOnPolygonHalf(PolygonPolygon.Polygon* polygon, int initVertex, int endVertexUnclamped, ref FPVector2 cp1, ref FPVector2 cp2, ref FPVector2 edgeNormal, out FPVector2 avgNormal)
            {
                // Callers must unwrap the end index by adding the count rather than pass a smaller
                // one.
                Assert.Check(endVertexUnclamped >= initVertex);
                
                var penetration    = FP._0;

                var prevVIdx = initVertex > 0 ? initVertex - 1 : polygon->VerticesCount - 1;
                avgNormal  = polygon->Normals[prevVIdx] * (polygon->Vertices[initVertex] - cp1).Magnitude;
                for (var i = initVertex; i <= endVertexUnclamped; i++)
                {
                    var vertexIdx = i % polygon->VerticesCount;
                    var contactPtOne  = polygon->Vertices[vertexIdx];
                    var contactPtTwo  = i == endVertexUnclamped ? cp2 : polygon->Vertices[(vertexIdx + 1) % polygon->VerticesCount];

                    avgNormal += polygon->Normals[vertexIdx] * (contactPtOne - contactPtTwo).Magnitude;
                    var p  = FPMath.Abs(FPVector2.Dot(contactPtOne - cp1, edgeNormal));
                    
                    if (p > penetration)
                    {
                        penetration = p;
                    }
                }
                avgNormal = avgNormal.Normalized;
                return penetration;
            }
        }

        /// <summary>
        /// Convex polygon-versus-polygon test by reference-face clipping (boxes included through
        /// the view below), together with the polygon view other checks share.
        /// </summary>
        public static class PolygonPolygon
        {
            /// <summary>
            /// Local-frame view of a polygon or box: vertices and normals in the shape's own frame,
            /// broad radius, world position and rotation. Normal i belongs to the face from vertex
            /// i to vertex i + 1, as the box layout below shows.
            /// </summary>
            public struct Polygon
            {
                public FPVector2 Position;
                public FP         Radius;
                public unsafe FPVector2* Vertices;
                public unsafe FPVector2* Normals;
                public int        VerticesCount;
                public int        NormalsCount;
                public FP         RotSin;
                public FP         RotCos;
                
                /// <summary>
                /// A polygon view points at the entry's own arrays. A box view writes four corners
                /// and normals into the scene's buffers for frame.Thread, so the next box view on
                /// that thread overwrites them. Any other shape returns at once and leaves the view
                /// unchanged, position and rotation included.
                /// </summary>
                public unsafe void Set(FrameThreadSafe frame, Entry2D* entry)
                {
                    var shapePtr = entry->Shape;
                    switch (shapePtr->_type)
                    {
                        case Shape2DType.Polygon:
                        {
                            Vertices      = entry->Polygon.Vertices;
                            Normals       = entry->Polygon.Normals;
                            Radius        = shapePtr->Polygon._broadRadius;
                            VerticesCount = entry->Polygon.VerticesCount;
                            NormalsCount  = entry->Polygon.NormalsCount;
                            break;
                        }
                        case Shape2DType.Box:
                        {
                            Radius = shapePtr->BroadRadius;
                            NormalsCount = 4;
                            VerticesCount = 4;
                            var tls = frame.Context.Physics2D._scene->GetTLS(frame.Thread);
                            Vertices = tls->BoxVertices;
                            Normals = tls->BoxNormals;
                            var bShape = default(BoxBox.OOBB);
                            bShape.Set(shapePtr->Box.Extents);
                            *Vertices = bShape.UL;
                            // Corners run UL, LL, LR, UR, counter-clockwise, and the normals run
                            // Left, Down, Right, Up. So face UL→LL has normal Left, LL→LR Down,
                            // LR→UR Right and UR→UL Up.
                            Vertices[1] = bShape.LL;
                            Vertices[2] = bShape.LR;
                            Vertices[3] = bShape.UR;
                            
                            *Normals = FPVector2.Left;
                            Normals[1] = FPVector2.Down;
                            Normals[2] = FPVector2.Right;
                            Normals[3] = FPVector2.Up;
                            break;
                        }
                        default:
                        {
                            return;
                        }
                    }
                    Position = entry->Narrow.Position;
                    RotSin   = entry->Narrow.RotSin;
                    RotCos   = entry->Narrow.RotCos;
                }
            }

            /// <summary>
            /// Reference and incident face clipping: the face of least penetration picks the
            /// reference polygon, and the incident face of the other is clipped against the
            /// reference face's side planes. The normal points from A to B.
            /// </summary>
            public static unsafe bool Check(FrameThreadSafe frame, CollisionManifoldInfo2D* mInfo, bool detailedManifold)
            {
                var m = mInfo->Manifold;
                var a = default(Polygon);
                var b = default(Polygon);
                a.Set(frame, mInfo->EntryA);
                // a box view lives in per-thread scratch memory, so a second box needs its own copy
                var scratch = stackalloc FPVector2[8];
                if (mInfo->EntryA->Shape->_type == Shape2DType.Box)
                {
                    for (var i = 0; i < 4; i++)
                    {
                        scratch[i] = a.Vertices[i];
                        scratch[i + 4] = a.Normals[i];
                    }
                    a.Vertices = scratch;
                    a.Normals = scratch + 4;
                }
                b.Set(frame, mInfo->EntryB);

                // Broad reject when the centres are farther apart than the sum of the broad radii;
                // equal distance still goes on to the full test.
                var dx = b.Position.X.RawValue - a.Position.X.RawValue;
                var dy = b.Position.Y.RawValue - a.Position.Y.RawValue;
                var rs = a.Radius.RawValue + b.Radius.RawValue;
                if ((dx * dx >> 16) + (dy * dy >> 16) > (rs * rs >> 16))
                {
                    return false;
                }

                // Each call returns, for this polygon's best face, the signed distance of the
                // other polygon's deepest vertex. Zero or more means that face separates the
                // polygons, so either call can end the test.
                var penetrationA = FindAxisLeastPenetration(out var faceA, &a, &b);
                if (penetrationA >= 0)
                {
                    return false;
                }
                var penetrationB = FindAxisLeastPenetration(out var faceB, &b, &a);
                if (penetrationB >= 0)
                {
                    return false;
                }

                Polygon* refPoly;
                Polygon* incPoly;
                int referenceIndex;
                bool flip;
                // 0.95 and 0.01 bias towards A, so the reference face does not flicker
                if (penetrationA >= ((penetrationB * 62259 >> 16) + (penetrationA * FP._0_01.RawValue >> 16)))
                {
                    // Both values are negative here. With penetrationA −0.3 and penetrationB −0.5
                    // the bound is −0.475 − 0.003 = −0.478, so A supplies the reference face.
                    refPoly = &a; incPoly = &b; referenceIndex = faceA; flip = false;
                }
                else
                {
                    refPoly = &b; incPoly = &a; referenceIndex = faceB; flip = true;
                }

                var incidentFace = stackalloc FPVector2[2];
                // The incident face is the other polygon's face most opposed to the reference
                // normal, returned as two world points.
                FindIncidentFace(incidentFace, refPoly, incPoly, referenceIndex);

                // The reference face runs from its vertex to the next one, wrapping to 0, and both
                // ends go to world space with the forward rotation.
                var v1 = refPoly->Vertices[referenceIndex];
                referenceIndex = referenceIndex + 1 == refPoly->VerticesCount ? 0 : referenceIndex + 1;
                var v2 = refPoly->Vertices[referenceIndex];
                var w1 = default(FPVector2);
                w1.X.RawValue = (v1.X.RawValue * refPoly->RotCos.RawValue >> 16) - (v1.Y.RawValue * refPoly->RotSin.RawValue >> 16) + refPoly->Position.X.RawValue;
                w1.Y.RawValue = (v1.X.RawValue * refPoly->RotSin.RawValue >> 16) + (v1.Y.RawValue * refPoly->RotCos.RawValue >> 16) + refPoly->Position.Y.RawValue;
                var w2 = default(FPVector2);
                w2.X.RawValue = (v2.X.RawValue * refPoly->RotCos.RawValue >> 16) - (v2.Y.RawValue * refPoly->RotSin.RawValue >> 16) + refPoly->Position.X.RawValue;
                w2.Y.RawValue = (v2.X.RawValue * refPoly->RotSin.RawValue >> 16) + (v2.Y.RawValue * refPoly->RotCos.RawValue >> 16) + refPoly->Position.Y.RawValue;

                // side is the unit direction along the reference face, and faceNormal = (side.y,
                // −side.x) turns it clockwise, which for counter-clockwise vertices is the outward
                // normal. For a box face UL→LL, side (0, −1) gives (−1, 0).
                var side = default(FPVector2);
                side.X.RawValue = w2.X.RawValue - w1.X.RawValue;
                side.Y.RawValue = w2.Y.RawValue - w1.Y.RawValue;
                side = FPVector2.Normalize(side);
                var faceNormal = default(FPVector2);
                faceNormal.X.RawValue = side.Y.RawValue;
                faceNormal.Y.RawValue = -side.X.RawValue;

                // The incident face is clipped to the strip between the reference face's ends:
                // first against the plane through w1 facing back along side, then against the
                // plane through w2 facing along it. Fewer than two points left means no contact.
                var negSide = default(FPVector2);
                negSide.X.RawValue = -side.X.RawValue;
                negSide.Y.RawValue = -side.Y.RawValue;
                var negC = -((side.X.RawValue * w1.X.RawValue >> 16) + (side.Y.RawValue * w1.Y.RawValue >> 16));
                if (Clip(ref negSide, negC, incidentFace) < 2)
                {
                    return false;
                }
                var posC = (side.X.RawValue * w2.X.RawValue >> 16) + (side.Y.RawValue * w2.Y.RawValue >> 16);
                if (Clip(ref side, posC, incidentFace) < 2)
                {
                    return false;
                }

                // s0 and s1 are the clipped points' signed distances above the reference face, and
                // both above it means no contact.
                var c = (faceNormal.X.RawValue * w1.X.RawValue >> 16) + (faceNormal.Y.RawValue * w1.Y.RawValue >> 16);
                var s0 = (faceNormal.X.RawValue * incidentFace[0].X.RawValue >> 16) + (faceNormal.Y.RawValue * incidentFace[0].Y.RawValue >> 16) - c;
                var s1 = (faceNormal.X.RawValue * incidentFace[1].X.RawValue >> 16) + (faceNormal.Y.RawValue * incidentFace[1].Y.RawValue >> 16) - c;
                if (s0 > 0 && s1 > 0)
                {
                    return false;
                }

                if (detailedManifold)
                {
                    // Only points on or below the face become contacts, and the penetration is the
                    // average of their depths. At least one point qualifies, because the case with
                    // both above has already returned. The normal is negated when B supplied the
                    // reference face.
                    m->Normal = flip ? -faceNormal : faceNormal;
                    long penetration = 0;
                    var points = 0;
                    if (s0 <= 0)
                    {
                        CollisionManifold2D.AddContactPoint(m, ref incidentFace[0]);
                        penetration -= s0;
                        points++;
                    }
                    if (s1 <= 0)
                    {
                        CollisionManifold2D.AddContactPoint(m, ref incidentFace[1]);
                        penetration -= s1;
                        points++;
                    }
                    m->Penetration.RawValue = penetration / points;
                }
                return true;
            }

            /// <summary>
            /// Find the axis of least penetration between two polygons.
            /// </summary>
            static unsafe long FindAxisLeastPenetration(out int faceIndex, Polygon* a, Polygon* b)
            {
                var bestDistance = FP.MinValue.RawValue;
                var bestIndex    = 0;

                var vertices = a->Vertices;
                var normals  = a->Normals;
                
                var aRotSin = a->RotSin.RawValue;
                var aRotCos = a->RotCos.RawValue;
                
                var bVert     = b->Vertices;
                
                var bRotSin = b->RotSin.RawValue;
                var bRotCos = b->RotCos.RawValue;
                
                // For each face of a, its normal is carried into b's frame and b's vertex deepest
                // against that face is found; that vertex's signed distance from the face plane is
                // d. The face with the largest d is returned. Faces run from last to first and
                // only a strictly larger d replaces the best, so ties keep the higher index.
                for (var i = a->VerticesCount - 1; i >= 0; i--)
                {
                    var local   = normals[i];
                    var rotated = default(FPVector2);
                    
                    rotated.X.RawValue    = (local.X.RawValue * aRotCos >> 16) - (local.Y.RawValue * aRotSin >> 16);
                    rotated.Y.RawValue    = (local.X.RawValue * aRotSin >> 16) + (local.Y.RawValue * aRotCos >> 16);
                    
                    local.X.RawValue = (rotated.X.RawValue * bRotCos >> 16) + (rotated.Y.RawValue * bRotSin >> 16);
                    local.Y.RawValue = (rotated.Y.RawValue * bRotCos >> 16) - (rotated.X.RawValue * bRotSin >> 16);
                    
                    var negNormal     = default(FPVector2);
                    negNormal.X.RawValue  = -local.X.RawValue;
                    negNormal.Y.RawValue  = -local.Y.RawValue;
                    
                    var distantPoint = FP.MinValue.RawValue;
                    var most = default(FPVector2);
                    // Support search: the b vertex with the largest projection on the negated
                    // normal lies farthest into a's face, and ties keep the higher index.
                    for (var j = b->VerticesCount - 1; j >= 0; j--)
                    {
                        var bPoint = bVert[j];
                        var vec = (bPoint.X.RawValue * negNormal.X.RawValue >> 16) + (bPoint.Y.RawValue * negNormal.Y.RawValue >> 16);
                        if (vec > distantPoint)
                        {
                            most   = bPoint;
                            distantPoint = vec;
                        }
                    }

                    // a's face vertex is taken to world space relative to b's position and then
                    // into b's frame, which makes it comparable with b's local vertices.
                    var v = vertices[i];
                    var t = default(FPVector2);
                    t.X.RawValue = (v.X.RawValue * aRotCos >> 16) - (v.Y.RawValue * aRotSin >> 16);
                    t.Y.RawValue = (v.X.RawValue * aRotSin >> 16) + (v.Y.RawValue * aRotCos >> 16);
                    t.X.RawValue += a->Position.X.RawValue - b->Position.X.RawValue;
                    t.Y.RawValue += a->Position.Y.RawValue - b->Position.Y.RawValue;
                    
                    v = t;
                    
                    t.X.RawValue = (v.X.RawValue * bRotCos >> 16) + (v.Y.RawValue * bRotSin >> 16); // Transform vertex of A into local space of B
                    t.Y.RawValue = (v.Y.RawValue * bRotCos >> 16) - (v.X.RawValue * bRotSin >> 16);
                    var transPt = default(FPVector2);
                    transPt.X.RawValue = most.X.RawValue - t.X.RawValue;
                    transPt.Y.RawValue = most.Y.RawValue - t.Y.RawValue;
                    
                    var d     = (local.X.RawValue * transPt.X.RawValue >> 16) + (local.Y.RawValue * transPt.Y.RawValue >> 16);
                    if (d > bestDistance)
                    {
                        bestDistance = d;
                        bestIndex    = i;
                    }
                }
                faceIndex = bestIndex;
                return bestDistance;
            }
            
            /// <summary>
            /// Carries the reference normal into the incident polygon's frame and picks the
            /// incident face whose normal has the smallest dot product with it, the face turned
            /// most against the reference face; ties keep the higher index. That face's two
            /// vertices, i and i + 1 wrapping to 0, are written to v in world space.
            /// </summary>
            static unsafe void FindIncidentFace(FPVector2* v, Polygon* refPoly, Polygon* incPoly, int referenceIndex)
            {
                // The reference index must be a valid index into the reference normals.
                Assert.Check(referenceIndex < refPoly->NormalsCount);
                
                var refNorm   = refPoly->Normals;
                var incNorms  = incPoly->Normals;
                var incVerts  = incPoly->Vertices;

                var rotSin    = incPoly->RotSin.RawValue;
                var rotCos    = incPoly->RotCos.RawValue;
                
                // Calculate normal in incident's frame of reference
                var local   = refNorm[referenceIndex];
                var localCopy = local;
                local.X.RawValue = (localCopy.X.RawValue * refPoly->RotCos.RawValue >> 16) - (localCopy.Y.RawValue * refPoly->RotSin.RawValue >> 16);
                local.Y.RawValue = (localCopy.X.RawValue * refPoly->RotSin.RawValue >> 16) + (localCopy.Y.RawValue * refPoly->RotCos.RawValue >> 16);
                localCopy = local;
                local.X.RawValue = (localCopy.X.RawValue * rotCos >> 16) + (localCopy.Y.RawValue * rotSin >> 16);
                local.Y.RawValue = (localCopy.Y.RawValue * rotCos >> 16) - (localCopy.X.RawValue * rotSin >> 16);
                
                var indexMin = 0;
                var minDot = FP.MaxValue.RawValue;

                for (var i = incPoly->VerticesCount - 1; i >= 0; i--)
                {
                    var currNormal = incNorms[i];
                    var dot = (local.X.RawValue * currNormal.X.RawValue >> 16) + (local.Y.RawValue * currNormal.Y.RawValue >> 16);
                    
                    if (dot < minDot)
                    {
                        minDot    = dot;
                        indexMin = i;
                    }
                }
                
                var iniVert   = incVerts[indexMin];
                var iniVertLocal = iniVert;
                iniVert.X.RawValue = (iniVertLocal.X.RawValue * rotCos >> 16) - (iniVertLocal.Y.RawValue * rotSin >> 16) + incPoly->Position.X.RawValue;
                iniVert.Y.RawValue = (iniVertLocal.X.RawValue * rotSin >> 16) + (iniVertLocal.Y.RawValue * rotCos >> 16) + incPoly->Position.Y.RawValue;
                v[0] = iniVert;

                indexMin     = indexMin + 1 >= incPoly->VerticesCount ? 0 : indexMin + 1;
                var nxtVert  = incVerts[indexMin];
                var nxtVertLocal = nxtVert;
                nxtVert.X.RawValue = (nxtVertLocal.X.RawValue * rotCos >> 16) - (nxtVertLocal.Y.RawValue * rotSin >> 16) + incPoly->Position.X.RawValue;
                nxtVert.Y.RawValue = (nxtVertLocal.X.RawValue * rotSin >> 16) + (nxtVertLocal.Y.RawValue * rotCos >> 16) + incPoly->Position.Y.RawValue;
                v[1] = nxtVert;
            }
            
            /// <summary>
            /// Clips the two-point face against the half-plane n·x ≤ c in place and returns how
            /// many points remain. Points on or inside the plane are kept. If the ends lie on
            /// opposite sides, the crossing is added at back/(back − front) of the way from
            /// face[0]. With back −1 and front 3, face[0] is kept and the crossing lies a quarter
            /// of the way to face[1]. Slots not refilled keep copies of the input points, and the
            /// callers stop when fewer than two remain.
            /// </summary>
            static unsafe int Clip(ref FPVector2 n, long c, FPVector2* face)
            {
                byte* buffer  = stackalloc byte[sizeof(FPVector2) * 2];
                var out1  = (FPVector2*)buffer;
                var out2  = out1 + 1;
                var i      = 0;
                *out1     = face[0];
                *out2     = face[1];
                var back  = (n.X.RawValue * face->X.RawValue >> 16) + (n.Y.RawValue * face->Y.RawValue >> 16) - c;
                var front = (n.X.RawValue * face[1].X.RawValue >> 16) + (n.Y.RawValue * face[1].Y.RawValue >> 16) - c;
                
                if (back <= 0) out1[i++] = face[0];
                if (front <= 0) out1[i++] = face[1];

                // A negative product means the two ends lie on opposite sides of the plane, so the
                // segment crosses it.
                if ((back * front >> 16) < 0)
                {
                    var v = (back << 16) / (back - front);
                    var vP = default(FPVector2);
                    vP.X.RawValue = ((face[1].X.RawValue - face[0].X.RawValue) * v >> 16) + face[0].X.RawValue;
                    vP.Y.RawValue = ((face[1].Y.RawValue - face[0].Y.RawValue) * v >> 16) + face[0].Y.RawValue;
                    out1[i] = vP;
                    i++;
                }
                
                face[0] = *out1;
                face[1] = *out2;
                Assert.Check(i != 3);
                return i;
            }
        }
    }
}
