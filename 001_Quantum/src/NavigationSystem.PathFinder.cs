using System;
using Photon.Deterministic;

namespace Quantum
{
	public partial class Navigation
	{
		/// <summary>
		/// The result of the last search of a path finder.
		/// </summary>
		public interface IPathFinderData
		{
			int PathSize { get; }
			PathVertex[] Path { get; }
		}

		public partial class PathFinder
		{
			private unsafe ActiveVertex* GetNextActiveVertex(FrameThreadSafe frame)
			{
				// A full set of blocks gets one more block; the blocks already handed out never move.
				if (_verticesCount == _verticesBlocksCount * Constants.ActiveVertexDefaultSize)
				{
					var blocks = (ActiveVertex**) _allocator.AllocAndClear(sizeof(ActiveVertex*) * (_verticesBlocksCount + 1));
					Native.Utils.Copy(blocks, _verticesBlocks, sizeof(ActiveVertex*) * _verticesBlocksCount);
					_allocator.Free(_verticesBlocks);
					_verticesBlocks = blocks;
					_verticesBlocks[_verticesBlocksCount++] = (ActiveVertex*) _allocator.AllocAndClear(sizeof(ActiveVertex) * Constants.ActiveVertexDefaultSize);
				}

				return GetActiveVertexFromIndex(_verticesCount++);
			}

			private unsafe bool IsClosed(int triangle) => (_closedSet[triangle >> 3] & (1 << (triangle & 7))) != 0;

			/// <summary>
			/// Opens the triangle as reached from parent, or lowers its cost when this way is
			/// cheaper. The entry point is the link end, the closest point of the portal to the
			/// parent's point, or the parent's point for the start triangle.
			/// </summary>
			private unsafe void CreateOrUpdateVertex(int triangle, ActiveVertex* parent, PathQuality quality, FrameThreadSafe frame, NavMesh navmesh, int link = -1, int portalLeft = -1, int portalRight = -1)
			{
				if (IsClosed(triangle))
					return;

				FPVector3 pivot = parent->Pivot;
				long g;
				if (link >= 0)
				{
					ref var l = ref navmesh.Links[link];
					pivot = l.End;
					g = parent->G + ActiveVertex.Distance(parent->Pivot, l.Start, quality) +
						(l.CostOverride.RawValue > 0 ? l.CostOverride.RawValue : ActiveVertex.Distance(l.Start, l.End, quality));
				}
				else
				{
					if (portalLeft >= 0)
					{
						pivot = ActiveVertex.ClosestPointOnSegment(parent->Pivot, navmesh.Vertices[portalLeft].Point, navmesh.Vertices[portalRight].Point);
						ref var tri = ref navmesh.Triangles[triangle];
						pivot.Y.RawValue = NavMesh.GetHeightAtTriangleRaw(pivot, tri.Normal, navmesh.Vertices[tri.Vertex0].Point);
					}

					long cost = navmesh.Triangles[triangle].Cost.RawValue;
					long distance = ActiveVertex.Distance(parent->Pivot, pivot, quality);
					g = parent->G + (cost > 0 ? distance * cost >> FP.FRACTIONAL_BITS : distance);
				}

				ActiveVertex* vertex = _active[triangle];
				if (vertex == null)
				{
					vertex = GetNextActiveVertex(frame);
					vertex->Create(triangle, pivot, portalLeft, portalRight, parent, quality);
					vertex->Link = link;
					vertex->G = g;
					vertex->H = ActiveVertex.Distance(pivot, pos_end, quality);
					vertex->F = g + vertex->H;
					_active[triangle] = vertex;
					_open.Push(vertex);
				}
				else if (g < vertex->G)
				{
					vertex->Parent = parent;
					vertex->Pivot = pivot;
					vertex->Link = link;
					vertex->G = g;
					vertex->H = ActiveVertex.Distance(pivot, pos_end, quality);
					vertex->F = g + vertex->H;
					_open.Update(vertex);
				}
			}

			/// <summary>
			/// Runs the A* search over the triangles and writes the raw path: the start point, one
			/// node per triangle (two for a link), and the end point. False when the end triangle
			/// is not reachable or the raw path is full.
			/// </summary>
			private unsafe bool PathFindComplete(PathQuality quality, NavMeshRegionMask regionMask, FrameThreadSafe frame)
			{
				bool result = _rawPathSize > 0;

				while (!result && _open.Size > 0)
				{
					ActiveVertex* vertex = _open.Pop();
					int index = vertex->Index;

					if (index == tri_end)
					{
						pop_end = true;
						vertex_end->Parent = vertex;
						result = BuildRawPath();
						break;
					}

					_closedSet[index >> 3] |= (byte)(1 << (index & 7));

					ref var tri = ref _navmesh.Triangles[index];
					for (int i = 0; i < tri.Neighbors.Length; i++)
					{
						int neighbor = tri.Neighbors[i].Neighbor;
						if (_navmesh.Triangles[neighbor].Regions.IsSubset(regionMask))
						{
							CreateOrUpdateVertex(neighbor, vertex, quality, frame, _navmesh, -1, tri.Neighbors[i].LeftVertex, tri.Neighbors[i].RightVertex);
						}
					}

					if (tri.Links != null)
					{
						for (int i = 0; i < tri.Links.Length; i++)
						{
							ref var link = ref _navmesh.Links[tri.Links[i]];
							// A link is blocked when its regions are switched off.
							if (link.Region.IsMainArea == false && link.Region.IsSubset(regionMask) == false)
								continue;

							if (_navmesh.FindClosestTriangle(link.End, FP._0_25, regionMask, out int target, out _))
							{
								CreateOrUpdateVertex(target, vertex, quality, frame, _navmesh, tri.Links[i]);
							}
						}
					}
				}

				find_done = result;

				// Leave the triangle lookup and closed set empty for the next search.
				for (int i = 0; i < _verticesCount; i++)
				{
					int index = GetActiveVertexFromIndex(i)->Index;
					if (index >= 0)
					{
						_active[index] = null;
						_closedSet[index >> 3] = 0;
					}
				}

				_open.Clear();
				return result;
			}

			private unsafe bool BuildRawPath()
			{
				// Written from the end backwards, then reversed.
				if (PathAdd(pos_end, vertex_end->Index) == false)
					return false;

				for (ActiveVertex* v = vertex_end->Parent; v != vertex_start; v = v->Parent)
				{
					if (v->Link >= 0)
					{
						ref var link = ref _navmesh.Links[v->Link];
						if (PathAdd(link.End, v->Index) == false || PathAdd(link.Start, v->Parent->Index) == false)
							return false;
						_rawPath[_rawPathSize - 1].Link = v->Link;
						_rawPath[_rawPathSize - 2].Link = v->Link;
					}
					else if (PathAdd(v->Pivot, v->Index) == false)
					{
						return false;
					}
				}

				if (PathAdd(pos_start, vertex_start->Index) == false)
					return false;

				Array.Reverse(_rawPath, 0, _rawPathSize);
				return true;
			}
		}
	}
}
