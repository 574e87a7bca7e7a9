/*
 * Checks whether a second box, given by the start and end points of four of its edges, lies wholly
 * inside a box entry's oriented volume after that volume is grown by 2 percent. BoxInAABB grows
 * the entry's extents once and hands each of the eight points to PointInAABB. It stops at the
 * first point that falls outside. PointInAABB moves each point into the entry's local frame and
 * compares it against the grown extents.
 */
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum
{
	public partial class Physics3D
	{
		private partial class NarrowChecks
		{
			public static class BoxBox
			{
				private static FP allowedDotDiff = FP._0_75 + FP._0_20 + FP._0_02;
				/// <summary>
				/// Scales extents by 1.02, so an extent of 1 becomes 1.02 and points lying just
				/// past a face still count as inside.
				/// </summary>
				private static FP extentsExpansionMultiplier = FP._1 + FP._0_02;

				/// <summary>
				/// Returns true only when all eight edge endpoints pass, so one corner outside the
				/// grown box is enough to return false.
				/// </summary>
				private static unsafe bool BoxInAABB(ref CustomEdgesBox edges, Entry3D* boxEntry, ref FPVector3 offset)
				{
					var extentsExpanded = (*boxEntry->Shape).Box.Extents * extentsExpansionMultiplier;

					if (!PointInAABB(edges.e_00.start, boxEntry, ref extentsExpanded, ref offset))
						return false;

					if (!PointInAABB(edges.e_02.start, boxEntry, ref extentsExpanded, ref offset))
						return false;

					if (!PointInAABB(edges.e_04.start, boxEntry, ref extentsExpanded, ref offset))
						return false;

					if (!PointInAABB(edges.e_06.start, boxEntry, ref extentsExpanded, ref offset))
						return false;

					if (!PointInAABB(edges.e_00.end, boxEntry, ref extentsExpanded, ref offset))
						return false;

					if (!PointInAABB(edges.e_02.end, boxEntry, ref extentsExpanded, ref offset))
						return false;

					if (!PointInAABB(edges.e_04.end, boxEntry, ref extentsExpanded, ref offset))
						return false;

					if (!PointInAABB(edges.e_06.end, boxEntry, ref extentsExpanded, ref offset))
						return false;

					return true;
				}

				/// <summary>
				/// Subtracts offset and applies the entry's inverse rotation, which centres the box
				/// at the origin with its axes aligned. The point is then inside when each
				/// coordinate lies within plus or minus the expanded extents. Points exactly on a
				/// face pass, because only strict comparisons reject.
				/// </summary>
				private static unsafe bool PointInAABB(FPVector3 point, Entry3D* boxEntry, ref FPVector3 extentsExpanded, ref FPVector3 offset)
				{
					point = boxEntry->Narrow.RotationInverse * (point - offset);

					var min = -extentsExpanded;
					var max = extentsExpanded;

					if (point.X < min.X ||
					    point.Y < min.Y ||
					    point.Z < min.Z)
						return false;

					if (point.X > max.X ||
					    point.Y > max.Y ||
					    point.Z > max.Z)
						return false;

					return true;
				}

#pragma warning disable 649
				private struct RotationMatrix
				{
					public FP e_0_0;
					public FP e_0_1;
					public FP e_0_2;
					public FP e_1_0;
					public FP e_1_1;
					public FP e_1_2;
					public FP e_2_0;
					public FP e_2_1;
					public FP e_2_2;
				}
#pragma warning restore 649
			}
		}
	}
}
