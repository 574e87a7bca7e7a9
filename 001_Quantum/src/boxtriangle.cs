/*
 * Runs a separating-axis test between a box entry and a triangle, and fills a collision manifold
 * when they overlap. Check first moves the triangle into the box's local frame and rejects it with
 * per-axis bound tests. It then runs nine edge-cross-axis tests through the AxisTest methods and a
 * plane test through PlaneBoxOverlaps. The axis tests share one running minimum penetration,
 * passed by reference. Without a detailed manifold the method returns once every test passes.
 * Otherwise it folds in the face-axis and plane depths, writes Penetration, adds contact points in
 * world space and sets Normal from the triangle.
 */
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum
{
	public partial class Physics3D
	{
		private partial class NarrowChecks
		{
			public static class BoxTriangle
			{
				/// <summary>
				/// m-&gt;A supplies the box and m-&gt;Tri the triangle. Manifold fields are written
				/// only on the detailed path, and only after every separating test has passed.
				/// </summary>
				public static unsafe bool Check(CollisionManifold3D* m, bool detailedManifold)
				{
					var boxEntry = m->A;
					var box      = boxEntry->Shape->Box;
					var extents  = box.Extents;

					var   boxPosition   = boxEntry->Narrow.Position;
					var   boxRotationInverse = boxEntry->Narrow.RotationInverse;
					var triCcw      = *m->Tri;
					// Subtracts the box position and then applies the inverse rotation to each
					// vertex. For example, an unrotated box at (5,0,0) turns vertex (6,0,0) into
					// (1,0,0), so every later test compares against plus or minus extents.
					var tri          = new CustomVertexTriangle { v_0 = boxRotationInverse * (triCcw.A - boxPosition), v_1 = boxRotationInverse * (triCcw.B - boxPosition), v_2 = boxRotationInverse * (triCcw.C - boxPosition) };
					
					#region BoxIsOutsideAABB

					// The raw fixed-point values are compared as longs. On the cheap path they are
					// zeroed, because only the detailed path reads them later.
					long triMinXRaw, triMinYRaw, triMinZRaw, triMaxXRaw, triMaxYRaw, triMaxZRaw;
					if (!detailedManifold)
					{
						// The triangle is rejected only when all three vertices lie beyond the
						// same face. With extents.X of 1 and vertex X values of 1.5, 2 and 3,
						// every value exceeds 1 and the method returns false. A vertex exactly on
						// the face keeps the triangle.
						var referenceRaw = extents.X.RawValue;
						if (tri.v_0.X.RawValue > referenceRaw && tri.v_1.X.RawValue > referenceRaw && tri.v_2.X.RawValue > referenceRaw) return false;
						referenceRaw = -extents.X.RawValue;
						if (tri.v_0.X.RawValue < referenceRaw && tri.v_1.X.RawValue < referenceRaw && tri.v_2.X.RawValue < referenceRaw) return false;

						referenceRaw = extents.Y.RawValue;
						if (tri.v_0.Y.RawValue > referenceRaw && tri.v_1.Y.RawValue > referenceRaw && tri.v_2.Y.RawValue > referenceRaw) return false;
						referenceRaw = -extents.Y.RawValue;
						if (tri.v_0.Y.RawValue < referenceRaw && tri.v_1.Y.RawValue < referenceRaw && tri.v_2.Y.RawValue < referenceRaw) return false;

						referenceRaw = extents.Z.RawValue;
						if (tri.v_0.Z.RawValue > referenceRaw && tri.v_1.Z.RawValue > referenceRaw && tri.v_2.Z.RawValue > referenceRaw) return false;
						referenceRaw = -extents.Z.RawValue;
						if (tri.v_0.Z.RawValue < referenceRaw && tri.v_1.Z.RawValue < referenceRaw && tri.v_2.Z.RawValue < referenceRaw) return false;

						triMinXRaw = triMinYRaw = triMinZRaw = triMaxXRaw = triMaxYRaw = triMaxZRaw = 0;
					}
					else
					{
						// On the detailed path the min and max per axis are found with two
						// comparisons each. They are kept for the face-axis penetration below.
						if (tri.v_0.X.RawValue <= tri.v_1.X.RawValue)
						{
							triMinXRaw = tri.v_0.X.RawValue <= tri.v_2.X.RawValue ? tri.v_0.X.RawValue : tri.v_2.X.RawValue;
							triMaxXRaw = tri.v_1.X.RawValue >= tri.v_2.X.RawValue ? tri.v_1.X.RawValue : tri.v_2.X.RawValue;
						}
						else
						{
							triMinXRaw = tri.v_1.X.RawValue <= tri.v_2.X.RawValue ? tri.v_1.X.RawValue : tri.v_2.X.RawValue;
							triMaxXRaw = tri.v_0.X.RawValue >= tri.v_2.X.RawValue ? tri.v_0.X.RawValue : tri.v_2.X.RawValue;
						}
						// Rejects when the triangle's interval on this axis does not meet
						// [-extent, extent].
						if (triMinXRaw > extents.X.RawValue || triMaxXRaw < -extents.X.RawValue) return false;

						if (tri.v_0.Y.RawValue <= tri.v_1.Y.RawValue)
						{
							triMinYRaw = tri.v_0.Y.RawValue <= tri.v_2.Y.RawValue ? tri.v_0.Y.RawValue : tri.v_2.Y.RawValue;
							triMaxYRaw = tri.v_1.Y.RawValue >= tri.v_2.Y.RawValue ? tri.v_1.Y.RawValue : tri.v_2.Y.RawValue;
						}
						else
						{
							triMinYRaw = tri.v_1.Y.RawValue <= tri.v_2.Y.RawValue ? tri.v_1.Y.RawValue : tri.v_2.Y.RawValue;
							triMaxYRaw = tri.v_0.Y.RawValue >= tri.v_2.Y.RawValue ? tri.v_0.Y.RawValue : tri.v_2.Y.RawValue;
						}
						if (triMinYRaw > extents.Y.RawValue || triMaxYRaw < -extents.Y.RawValue) return false;

						if (tri.v_0.Z.RawValue <= tri.v_1.Z.RawValue)
						{
							triMinZRaw = tri.v_0.Z.RawValue <= tri.v_2.Z.RawValue ? tri.v_0.Z.RawValue : tri.v_2.Z.RawValue;
							triMaxZRaw = tri.v_1.Z.RawValue >= tri.v_2.Z.RawValue ? tri.v_1.Z.RawValue : tri.v_2.Z.RawValue;
						}
						else
						{
							triMinZRaw = tri.v_1.Z.RawValue <= tri.v_2.Z.RawValue ? tri.v_1.Z.RawValue : tri.v_2.Z.RawValue;
							triMaxZRaw = tri.v_0.Z.RawValue >= tri.v_2.Z.RawValue ? tri.v_0.Z.RawValue : tri.v_2.Z.RawValue;
						}
						if (triMinZRaw > extents.Z.RawValue || triMaxZRaw < -extents.Z.RawValue) return false;
					}

					#endregion
					
					// Starts at long.MaxValue so that the first real depth replaces it. Every
					// later test only lowers it.
					long penetrationRaw = long.MaxValue;

					#region AxisNine
#pragma warning disable 219

					// The three edge vectors run around the triangle. Crossing each box axis with
					// each edge gives the nine candidate separating axes.
					var f_0 = tri.v_1 - tri.v_0;
					var f_1 = tri.v_2 - tri.v_1;
					var f_2 = tri.v_0 - tri.v_2;

					// The absolute edge components form the box's projection radius on each cross
					// axis. The order in which they are passed matches the two box extents each
					// test uses.
					FP fa = FPMath.Abs(f_0.X), fb = FPMath.Abs(f_0.Y), fc = FPMath.Abs(f_0.Z);
					if (AxisTestX01(ref tri, ref extents, ref f_0, fc, fb, ref penetrationRaw)) return false;
					if (AxisTestY02(ref tri, ref extents, ref f_0, fc, fa, ref penetrationRaw)) return false;
					if (AxisTestZ12(ref tri, ref extents, ref f_0, fb, fa, ref penetrationRaw)) return false;

					fa = FPMath.Abs(f_1.X); fb = FPMath.Abs(f_1.Y); fc = FPMath.Abs(f_1.Z);
					if (AxisTestX01(ref tri, ref extents, ref f_1, fc, fb, ref penetrationRaw)) return false;
					if (AxisTestY02(ref tri, ref extents, ref f_1, fc, fa, ref penetrationRaw)) return false;
					if (AxisTestZ0(ref tri, ref extents, ref f_1, fb, fa, ref penetrationRaw)) return false;

					fa = FPMath.Abs(f_2.X); fb = FPMath.Abs(f_2.Y); fc = FPMath.Abs(f_2.Z);
					if (AxisTestX2(ref tri, ref extents, ref f_2, fc, fb, ref penetrationRaw)) return false;
					if (AxisTestY1(ref tri, ref extents, ref f_2, fc, fa, ref penetrationRaw)) return false;
					if (AxisTestZ12(ref tri, ref extents, ref f_2, fb, fa, ref penetrationRaw)) return false;
#pragma warning restore 219
					#endregion
					
					// Rotates only, with no translation, because the normal is a direction.
					var triInverseNormal = boxRotationInverse * triCcw.InverseNormal;

					// Fails when the whole box lies on one side of the triangle's plane. On
					// success it also yields the box corner deepest against the normal and, on the
					// detailed path, that corner's projection onto the plane.
					if (!PlaneBoxOverlaps(ref triInverseNormal, ref tri, ref extents, detailedManifold, out var deepestBoxVertex, out var deepestBoxVertexProj))
						return false;


					#region ProcessPenetrations

					// The cheap path reports overlap without touching Penetration, the contact
					// points or Normal.
					if (!detailedManifold) return true;

					// On each box face axis the depth is min(extent - triMin, extent + triMax).
					// With an extent of 1, triMin 0.5 and triMax 3, this gives min(0.5, 4) = 0.5.
					var penetration              = extents.X.RawValue - triMinXRaw; var penTemp = extents.X.RawValue + triMaxXRaw; if (penetration > penTemp) penetration = penTemp; if (penetration < penetrationRaw) penetrationRaw = penetration;
					penetration                  = extents.Y.RawValue - triMinYRaw; penTemp     = extents.Y.RawValue + triMaxYRaw; if (penetration > penTemp) penetration = penTemp; if (penetration < penetrationRaw) penetrationRaw = penetration;
					penetration                  = extents.Z.RawValue - triMinZRaw; penTemp     = extents.Z.RawValue + triMaxZRaw; if (penetration > penTemp) penetration = penTemp; if (penetration < penetrationRaw) penetrationRaw = penetration;

					// When the projected corner falls inside the triangle, the depth is the
					// distance from the corner to its projection. Otherwise PointPenetrationRaw
					// measures depth at the point returned on the triangle.
					var triDeepestPoint = ClosestPointOnTriangle(m->Tri, ref deepestBoxVertexProj, ref tri, ref triInverseNormal, ref box, out var insideTriangle);
					if (insideTriangle)
					{
						// Subtracting the projection in place turns deepestBoxVertex into the
						// offset vector. For example, (1,1,-1) minus (1,1,0.5) gives (0,0,-1.5),
						// of length 1.5.
						deepestBoxVertex.X.RawValue -= deepestBoxVertexProj.X.RawValue;
						deepestBoxVertex.Y.RawValue -= deepestBoxVertexProj.Y.RawValue;
						deepestBoxVertex.Z.RawValue -= deepestBoxVertexProj.Z.RawValue;
						// Each raw square is shifted right by 16 to rescale the fixed-point
						// product before the sum is passed to SqrtRaw.
						var pen = FPMath.SqrtRaw((deepestBoxVertex.X.RawValue * deepestBoxVertex.X.RawValue >> 16) + (deepestBoxVertex.Y.RawValue * deepestBoxVertex.Y.RawValue >> 16) + (deepestBoxVertex.Z.RawValue * deepestBoxVertex.Z.RawValue >> 16));
						if (pen < penetrationRaw) penetrationRaw = pen;
					}
					else
					{
						var pen = PointPenetrationRaw(ref triDeepestPoint, ref triInverseNormal, ref extents);
						if (pen < penetrationRaw) penetrationRaw = pen;
					}

					#endregion
					
					#region DidTriangleFailCollisionCheck
					
					// An axis test tolerates depths down to just above -FP.EN3, and any of them
					// can store a small negative value here. That case is rejected now, as a near
					// miss with no contact.
					if (penetrationRaw < 0)
						return false;

					m->Penetration.RawValue = penetrationRaw;

					#endregion

					#region FillContactPoints

					// expansion to cover cases where triangle vertices can be right on the extents constraints (and might be excluded from contact points)

					var boxExtentsExpanded = box._extents; boxExtentsExpanded.X.RawValue += FP.EN2.RawValue; boxExtentsExpanded.Y.RawValue += FP.EN2.RawValue; boxExtentsExpanded.Z.RawValue += FP.EN2.RawValue;
					// When all three local vertices fit the grown box, the world-space triangle
					// vertices become the contacts directly. Otherwise the triangle edges are
					// clipped against the box.
					if (PointInAabb(ref tri.v_0, ref boxExtentsExpanded) && PointInAabb(ref tri.v_1, ref boxExtentsExpanded) && PointInAabb(ref tri.v_2, ref boxExtentsExpanded))
					{
						CollisionManifold3D.AddContactPoint(m, ref triCcw.A);
						CollisionManifold3D.AddContactPoint(m, ref triCcw.B);
						CollisionManifold3D.AddContactPoint(m, ref triCcw.C);
					}
					else
					{
						ClipTriEdgesOnBoxPlanes(boxEntry, ref tri, ref boxExtentsExpanded, m);
						// Box edges are clipped against the triangle plane only while fewer than
						// four contacts have been found.
						if (m->ContactPointsCount < 4)
							ClipBoxEdgesOnTriPlane(boxEntry, ref triInverseNormal, ref tri, m);
					}
					
					// Returns false even though Penetration has already been written.
					if (m->ContactPointsCount == 0)
						return false;
					
					#endregion

					// Uses the world-space inverse normal, not the rotated local copy.
					m->Normal = triCcw.InverseNormal;
					return true;
				}

				#region AxisTests

				/// <summary>
				/// Projects vertices 0 and 2 onto the axis X cross edge. The edge's own two
				/// endpoints project to the same value, so two vertices are enough. When the edge
				/// is parallel to X the axis is zero and the test is skipped without changing
				/// penetration. The depth is the overlap of [min,max] with [-rad,rad]: rad 2, min 1
				/// and max 3 give min(1, 5) = 1. That depth is recorded before the separation
				/// check.
				/// </summary>
				private static bool AxisTestX01(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw)
				{
					if (edge.Z.RawValue == 0 && edge.Y.RawValue == 0)
						return false;

					FP min, max;
					var p0 = edge.Z * tri.v_0.Y - edge.Y * tri.v_0.Z;
					var p2 = edge.Z * tri.v_2.Y - edge.Y * tri.v_2.Z;
					if (p0 < p2)
					{
						min = p0;
						max = p2;
					}
					else
					{
						min = p2;
						max = p0;
					}

					var rad     = FPMath.Abs(fa * extends.Y + fb * extends.Z);
					var penetration = FPMath.Min(rad - min, rad + max);
					if (penetration.RawValue < penetrationRaw) penetrationRaw = penetration.RawValue;
					return penetration <= -FP.EN3;
				}

				/// <summary>
				/// Same test on the X cross edge axis, projecting vertices 0 and 1.
				/// </summary>
				private static bool AxisTestX2(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw)
				{
					if (edge.Z.RawValue == 0 && edge.Y.RawValue == 0)
						return false;

					FP min, max;
					var p0 = edge.Z * tri.v_0.Y - edge.Y * tri.v_0.Z;
					var p1 = edge.Z * tri.v_1.Y - edge.Y * tri.v_1.Z;
					if (p0 < p1)
					{
						min = p0;
						max = p1;
					}
					else
					{
						min = p1;
						max = p0;
					}

					var rad     = FPMath.Abs(fa * extends.Y + fb * extends.Z);
					var penetration = FPMath.Min(rad - min, rad + max);
					if (penetration.RawValue < penetrationRaw) penetrationRaw = penetration.RawValue;
					return penetration <= -FP.EN3;
				}

				/// <summary>
				/// The Y cross edge axis has no Y component, so the radius combines the X and Z
				/// extents. Vertices 0 and 2 are projected. The projection's sign is flipped, which
				/// leaves the overlap unchanged.
				/// </summary>
				private static bool AxisTestY02(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw)
				{
					if (edge.Z.RawValue == 0 && edge.X.RawValue == 0)
						return false;

					FP min, max;
					var p0 = -edge.Z * tri.v_0.X + edge.X * tri.v_0.Z;
					var p2 = -edge.Z * tri.v_2.X + edge.X * tri.v_2.Z;
					if (p0 < p2)
					{
						min = p0;
						max = p2;
					}
					else
					{
						min = p2;
						max = p0;
					}

					var rad     = FPMath.Abs(fa * extends.X + fb * extends.Z);
					var penetration = FPMath.Min(rad - min, rad + max);
					if (penetration.RawValue < penetrationRaw) penetrationRaw = penetration.RawValue;
					return penetration <= -FP.EN3;
				}

				/// <summary>
				/// Same Y-axis test, projecting vertices 0 and 1.
				/// </summary>
				private static bool AxisTestY1(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw)
				{
					if (edge.Z.RawValue == 0 && edge.X.RawValue == 0)
						return false;

					FP min, max;
					var p0 = -edge.Z * tri.v_0.X + edge.X * tri.v_0.Z;
					var p1 = -edge.Z * tri.v_1.X + edge.X * tri.v_1.Z;
					if (p0 < p1)
					{
						min = p0;
						max = p1;
					}
					else
					{
						min = p1;
						max = p0;
					}

					var rad     = FPMath.Abs(fa * extends.X + fb * extends.Z);
					var penetration = FPMath.Min(rad - min, rad + max);
					if (penetration.RawValue < penetrationRaw) penetrationRaw = penetration.RawValue;
					return penetration <= -FP.EN3;
				}

				/// <summary>
				/// The Z cross edge axis has no Z component, so the radius combines the X and Y
				/// extents. Vertices 1 and 2 are projected.
				/// </summary>
				private static bool AxisTestZ12(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw)
				{
					if (edge.Y.RawValue == 0 && edge.X.RawValue == 0)
						return false;

					FP min, max;
					var p1 = edge.Y * tri.v_1.X - edge.X * tri.v_1.Y;
					var p2 = edge.Y * tri.v_2.X - edge.X * tri.v_2.Y;
					if (p2 < p1)
					{
						min = p2;
						max = p1;
					}
					else
					{
						min = p1;
						max = p2;
					}

					var rad     = FPMath.Abs(fa * extends.X + fb * extends.Y);
					var penetration = FPMath.Min(rad - min, rad + max);
					if (penetration.RawValue < penetrationRaw) penetrationRaw = penetration.RawValue;
					return penetration <= -FP.EN3;
				}

				/// <summary>
				/// Same Z-axis test, projecting vertices 0 and 1.
				/// </summary>
				private static bool AxisTestZ0(ref CustomVertexTriangle tri, ref FPVector3 extends, ref FPVector3 edge, FP fa, FP fb, ref long penetrationRaw)
				{
					if (edge.Y.RawValue == 0 && edge.X.RawValue == 0)
						return false;

					FP min, max;
					var p0 = edge.Y * tri.v_0.X - edge.X * tri.v_0.Y;
					var p1 = edge.Y * tri.v_1.X - edge.X * tri.v_1.Y;
					if (p0 < p1)
					{
						min = p0;
						max = p1;
					}
					else
					{
						min = p1;
						max = p0;
					}

					var rad     = FPMath.Abs(fa * extends.X + fb * extends.Y);
					var penetration = FPMath.Min(rad - min, rad + max);
					if (penetration.RawValue < penetrationRaw) penetrationRaw = penetration.RawValue;
					return penetration <= -FP.EN3;
				}

				#endregion
				
				#region PlaneBoxOverlaps

				/// <summary>
				/// Flips each extent's sign where the normal component is negative, which gives the
				/// corner lying furthest along n. The opposite corner lies least far along n. The
				/// box overlaps the plane only when these two corners straddle the plane or touch
				/// it. For example, with extents (1,1,1), n of (0,0,-1) and v0.z of 0.5, the
				/// projections are 1.5 and -0.5, so they overlap. The projection of the corner onto
				/// the plane is then (1,1,0.5), if n has unit length.
				/// </summary>
				private static bool PlaneBoxOverlaps(ref FPVector3 triInverseNormal, ref CustomVertexTriangle tri, ref FPVector3 extents, bool detailedManifold, out FPVector3 deepestBoxVertex, out FPVector3 deepestBoxVertexProj)
				{
					deepestBoxVertex = extents;
					deepestBoxVertexProj = default;

					var vert = tri.v_0;
					var n    = triInverseNormal;

					if (n.X.RawValue < 0)
						deepestBoxVertex.X.RawValue = -deepestBoxVertex.X.RawValue;
					if (n.Y.RawValue < 0)
						deepestBoxVertex.Y.RawValue = -deepestBoxVertex.Y.RawValue;
					if (n.Z.RawValue < 0)
						deepestBoxVertex.Z.RawValue = -deepestBoxVertex.Z.RawValue;

					FPVector3 deepestDiff = default;
					deepestDiff.X.RawValue = deepestBoxVertex.X.RawValue - vert.X.RawValue;
					deepestDiff.Y.RawValue = deepestBoxVertex.Y.RawValue - vert.Y.RawValue;
					deepestDiff.Z.RawValue = deepestBoxVertex.Z.RawValue - vert.Z.RawValue;
					var deepestProj = FPVector3.Dot(n, deepestDiff).RawValue;
					if (deepestProj < 0)
					{
						return false;
					}

					FPVector3 otherDiff = default;
					otherDiff.X.RawValue = -deepestBoxVertex.X.RawValue - vert.X.RawValue;
					otherDiff.Y.RawValue = -deepestBoxVertex.Y.RawValue - vert.Y.RawValue;
					otherDiff.Z.RawValue = -deepestBoxVertex.Z.RawValue - vert.Z.RawValue;
					if (FPVector3.Dot(n, otherDiff).RawValue > 0)
					{
						return false;
					}
					
					// The projection is computed only on the detailed path. Otherwise
					// deepestBoxVertexProj stays at default.
					if (detailedManifold)
					{
						deepestBoxVertexProj.X.RawValue = deepestBoxVertex.X.RawValue - (deepestProj * n.X.RawValue >> 16);
						deepestBoxVertexProj.Y.RawValue = deepestBoxVertex.Y.RawValue - (deepestProj * n.Y.RawValue >> 16);
						deepestBoxVertexProj.Z.RawValue = deepestBoxVertex.Z.RawValue - (deepestProj * n.Z.RawValue >> 16);
					}
					
					return true;
				}

				#endregion
			}
		}
	}
}
