using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Photon.Deterministic.Protocol;

namespace Quantum {
	using Core;
	using static Navigation;
	using Physics3D;

	/// <summary>
	/// This is the main pre-baked 2D navigation and pathfinding data object.
	/// It contains navmesh geometry flattened on the X-Z (2D) plane with information about 
	/// cached triangle neighbors.
	/// It also contains information to construct a fast spatial acceleration structure.
	/// </summary>
	[Serializable]
	public class NavMesh : AssetObject, IBuiltInAssetObject {
		/// <summary>
		/// Fully qualified navmesh name. Must match the Baked_Filename!
		/// Must be identical to the name of the NavMesh asset generated in the Quantum Unity plugin.
		/// </summary>
		public string Name;

		/// <summary>
		/// Binary data asset that holds the baked navmesh data. Deserialized when loading the asset.
		/// </summary>
		public AssetRefBinaryData DataAsset;

		/// <summary>
		/// This is deprecated. Use the DataAsset instead.
		/// </summary>
		[Obsolete("Use DataAsset instead")]
		[Inspector.HideInInspector]
		public string DataFilepath;

		/// <summary>
		/// Number of navmesh grid cells along the X dimension.
		/// Set by the pre-baker.
		/// </summary>
		public int GridSizeX;

		/// <summary>
		/// Number of navmesh grid cells along the Y dimension.
		/// Set by the pre-baker.
		/// </summary>
		public int GridSizeY;
		
		/// <summary>
		/// World unit size of a single navmesh grid.
		/// </summary>
		public int GridNodeSize;

		/// <summary>
		/// Navmesh world origin offset.
		/// </summary>
		public FPVector2 WorldOffset;

		/// <summary>
		/// The minimum navmesh agent radius that was used while baking.
		/// Each agent radius that was larger than this value resulted in virtual radius offset of the walkable navmesh,
		/// so the navmesh might not be reachable by agents that are too large.
		/// If you want to bake a navmesh for bigger agents, off-set the navmesh geometry in X-Z to create a virtual gap of radius * agent size.
		/// </summary>
		public FP MinAgentRadius;

		/// <summary>
		/// Navmesh triangles.
		/// Each triangle defines it's three vertex indices, first neighbors and a navigation cost.
		/// Navmesh triangles have a predefined CCW vertex order and are flattened on the X-Z plane.
		/// </summary>
		[NonSerialized]
		public NavMeshTriangle[] Triangles;

		/// <summary>
		/// Navmesh triangle spatial acceleration structure, essentially a 2D grid with individual arrays of triangle indices per grid cell.
		/// Use Navmesh.CalculateGridIndex to figure out which cell a relevant triangle position belongs to.
		/// Can be used to find the most likely navmesh triangle given a 2D position on the navmesh.
		/// </summary>
		[NonSerialized]
		public NavMeshTriangleNode[] TrianglesGrid;

		/// <summary>
		/// Navmesh vertices.
		/// Note that not all vertex points may be referenced, check the triangle array.
		/// Navmesh vertices may have more than their 3D world points associated with them to make funneling possible.
		/// </summary>
		[NonSerialized]
		public NavMeshVertex[] Vertices;

		/// <summary>
		/// Navmesh border triangle refernce spatial acceleration structure, consisting of a 2D grid with an array of border indices per cell.
		/// Use Navmesh.CalculateGridIndex to figure out which cell a relevant triangle position belongs to.
		/// Can be used to find closest borders to a given 2D navmesh position.
		/// </summary>
		[NonSerialized]
		public NavMeshBorderNode[] BorderGrid;

		/// <summary>
		/// 2D Navmesh triangle center spatial acceleration structure, essentially a 2D grid with individual arrays of triangle indices and their center world positions per grid cell.
		/// Use Navmesh.CalculateGridIndex to figure out which cell a relevant position belongs to.
		/// It is used to find closest triangle centers to a given 2D position, for example, to find a triangle a pathfinder agent needs to bind to.
		/// </summary>
		[NonSerialized]
		public NavMeshTriangleCenterGridNode[] TrianglesCenterGrid;

		/// <summary>
		/// Navmesh borders.
		/// Each border has a region mask, refers to it's adjacent triangles and has a 3D segment along it's border edge.
		/// The border normal faces to the outside of the navmesh away from the assigned middle triangle.
		/// </summary>
		[NonSerialized]
		public NavMeshBorder[] Borders;

		/// <summary>
		/// Off-mesh link array. Off mesh links can be used to connect two triangles of the navmesh. (e.g. jump ledges).
		/// The link can be flags as one-way only or bidirectional.
		/// This array does not contain any movement information to process the link. This is usually handled in user-defined navmesh data component.
		/// </summary>
		[NonSerialized]
		public NavMeshLink[] Links;
		
		#region IBuiltInAssetObject implementation
		/// <summary>
		/// Double dispatch: the visitor gets the concrete NavMesh overload without a type switch.
		/// </summary>
		void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) {
			visitor.Visit(this);
		}
		#endregion
		
		/// <summary>
		/// Returns the number of navmesh borders.
		/// </summary>
		public int BorderCount { get { return Borders?.Length ?? 0; } }

		/// <inheritdoc select="summary" cref="AssetObject.Loaded"/>
		public override void Loaded(IResourceManager assets, Native.Allocator allocator) {
			// With no valid data asset nothing is deserialized, and every geometry array below
			// stays null.
			if (DataAsset.Id.IsValid == true) {
				var data = (BinaryData)assets.GetAsset(DataAsset.Id, true);
				if (data != null) {
					try {
						using (var stream = data.CreateByteStream()) {
							// Fills all the NonSerialized arrays, in the order Serialize reads
							// them.
							Serialize(stream, false);
						}
					} catch (Exception e) {
						Log.Error("Serializing the asset with guid {0} for navmesh {1} {2} caused an error", DataAsset.Id, Name, Identifier.Guid);
						throw e;
					} finally {
						// This runs on success and on failure. The raw binary asset is released
						// once the navmesh holds the data. Dynamic assets are left to their owner.
						if (DataAsset.Id.IsDynamic == false)
							assets.DisposeAsset(DataAsset.Id);
					}
				} else {
					// A missing data asset only logs a warning. Loading continues with empty
					// geometry.
					Log.Warn("NavMesh cannot load data file from " + DataAsset.Id);
				}
			}
		}

		/// <summary>
		/// Calculates the navmesh grid index from a given 3D world position.
		/// Internally used to preprocess different collisions.
		/// </summary>
		/// <param name="positionX">position X</param>
		/// <param name="positionZ">position Z</param>
		/// <returns></returns>
		internal unsafe int CalculateNodeGridIndex(FP positionX, FP positionZ) {
			// The grid is centred on the origin, so half its world extent is added before
			// dividing. The half extent is shifted into FP raw form (16 fractional bits). Example:
			// GridSizeX 10 and GridNodeSize 4 give a half extent of 20, so X = -6 maps to 14 and
			// then cell 3. Nothing is clamped, so positions off the grid give indices outside
			// 0..GridSizeX*GridSizeY-1, and callers must range check.
			long posXRaw = ((GridSizeX * GridNodeSize / 2) << 16) + positionX.RawValue;
			long posZRaw = ((GridSizeY * GridNodeSize / 2) << 16) + positionZ.RawValue;
			int x = (int)(posXRaw >> 16) / GridNodeSize;
			int z = (int)(posZRaw >> 16) / GridNodeSize;
			return z * GridSizeX + x;
		}

		/// <summary>
		/// Calculates the navmesh grid position from world position.
		/// </summary>
		/// <param name="positionX">World position.</param>
		/// <param name="positionZ">World position.</param>
		/// <param name="x">navmesh space x position</param>
		/// <param name="z">navmesh space z position</param>
		internal unsafe void CalculateNodeGridPosition(FP positionX, FP positionZ, out int x, out int z) {
			// Same mapping as CalculateNodeGridIndex, but returns the cell coordinates unclamped
			// instead of one flat index.
			long posXRaw = ((GridSizeX * GridNodeSize / 2) << 16) + positionX.RawValue;
			long posZRaw = ((GridSizeY * GridNodeSize / 2) << 16) + positionZ.RawValue;
			x = (int)(posXRaw >> 16) / GridNodeSize;
			z = (int)(posZRaw >> 16) / GridNodeSize;
		}

		/// <summary>
		/// Clamps a 3D world position to the navmesh bounds in 2D on the X-Z plane based on grid size and node size.
		/// </summary>
		/// <param name="position"></param>
		public void ClampToGrid(ref FPVector3 position) {
			// The bounds are symmetric about the origin. Example: a 10 x 4 grid clamps X to [-20,
			// 20]. Y is left untouched.
			FPVector2 webMax = new FPVector2(GridSizeX * GridNodeSize / 2, GridSizeY * GridNodeSize / 2);
			FPVector2 webMin = -webMax;
			position.X = FPMath.Clamp(position.X, webMin.X, webMax.X);
			position.Z = FPMath.Clamp(position.Z, webMin.Y, webMax.Y);
		}

		/// <summary>
		/// Calculates navmesh height (FP raw) apposition X-Z position on a given navmesh triangle.
		/// </summary>
		/// <param name="p">2D position X and Z</param>
		/// <param name="normal">Navmesh triangle normal</param>
		/// <param name="v0">Navmesh triangle first vertex position</param>
		/// <returns>Navmesh height as int64 FP.RawValue</returns>
		public static long GetHeightAtTriangleRaw(FPVector3 p, FPVector3 normal, FPVector3 v0) {
			// Solves the plane equation n·v = d for y at the X-Z point. Each raw product is
			// shifted right by 16 to stay in FP scale.
			var d = ((normal.X.RawValue * v0.X.RawValue) >> 16) + ((normal.Y.RawValue * v0.Y.RawValue) >> 16) + ((normal.Z.RawValue * v0.Z.RawValue) >> 16);
			// A vertical triangle has no unique height, so the input height is passed through.
			if (normal.Y.RawValue == 0)	return p.Y.RawValue;
			// Shifting left before dividing by the raw normal Y keeps the quotient in FP raw form.
			return ((d - ((normal.X.RawValue * p.X.RawValue) >> 16) - ((normal.Z.RawValue * p.Z.RawValue) >> 16)) << 16) / normal.Y.RawValue;
		}

		/// <summary>
		/// Find the closest navmesh triangle from a given position. Also returns the 3D projected point on the triangle.
		/// Useful to align agents to navmeshes.
		/// </summary>
		/// <param name="sourcePosition"></param>
		/// <param name="radius"></param>
		/// <param name="regionMask"></param>
		/// <param name="triangle"></param>
		/// <param name="closestPosition"></param>
		/// <param name="mailbox"></param>
		/// <returns></returns>
		public bool FindClosestTriangle(FPVector3 sourcePosition, FP radius, NavMeshRegionMask regionMask, out int triangle, out FPVector3 closestPosition, MailboxSet8 mailbox = null) {

			// The outputs are reset first, so a failed search returns triangle -1 and a zero
			// position.
			FPVector3 barycentric = default, closestPointOnTriangle = default;
			triangle = -1;
			closestPosition.X.RawValue = 0;
			closestPosition.Y.RawValue = 0;
			closestPosition.Z.RawValue = 0;

			// exlude any recently checked navmesh triangles
			mailbox?.StartSearch();

			// Two separate best scores are kept: vertical distance for triangles that contain the
			// point in X-Z, and closest distance for triangles only near it.
			long distanceToClosestTriangleRaw = FP.UseableMax.RawValue;
			long distanceToClosestTriangle2DYRaw = FP.UseableMax.RawValue;

			// Calculate the starting cell
			int x, z;
			CalculateNodeGridPosition(sourcePosition.X, sourcePosition.Z, out x, out z);

			// Clamping lets a position off the grid still start searching from the nearest edge
			// cell.
			x = FPMath.Clamp(x, 0, this.GridSizeX - 1);
			z = FPMath.Clamp(z, 0, this.GridSizeY - 1);

			// The number of rings searched beyond the start cell is the radius divided by half a
			// cell, rounded. Example: radius 2 with GridNodeSize 4 gives 1 ring. Radius 0 searches
			// only the start cell.
			int minMax = FPMath.RoundToInt(radius / (GridNodeSize >> 1));

			// Loop through cells in growing square rings around the starting cell to find the closest 
			// triangle to the sourcePosition. Each step checks the ring that is radiusStep cells away.
			for (int iRadiusStep = 0; iRadiusStep <= minMax; iRadiusStep++) {
				// Loop around the edge of the square for the current radiusStep.
				for(int iOffsetZ = -iRadiusStep; iOffsetZ <= iRadiusStep; iOffsetZ++) {
					for(int iOffsetX = -iRadiusStep; iOffsetX <= iRadiusStep; iOffsetX++) {
						// Only cover the cells on the edge of the ring and not every 
						// cell inside the square.
						if(Math.Abs(iOffsetX) != iRadiusStep && Math.Abs(iOffsetZ) != iRadiusStep)
							continue;

						// If we are outside of the navmesh grid, skip this cell.
						if((x + iOffsetX < 0) || 
							(x + iOffsetX > this.GridSizeX - 1) ||
							(z + iOffsetZ < 0) || 
							(z + iOffsetZ > this.GridSizeY - 1) )
							continue;

						// Convert back to 1D index from the 2D grid coords.
						int index = (x + iOffsetX) + ((iOffsetZ + z) * this.GridSizeX);
						
						// Skip if there are no triangles in the grid cell.
						if (TrianglesGrid[index].Triangles == null)
							continue;

						// A triangle can be listed in several cells. The mailbox, when given,
						// keeps it from being scored twice.
						for (int t = 0; t < TrianglesGrid[index].Triangles.Length; t++) {
							int checkTriangle = TrianglesGrid[index].Triangles[t];

							// check the triangle is available, but skip if the triangle is ignored.
							if (mailbox != null && mailbox.AlreadyChecked(checkTriangle)) {
								continue;
							}

							// Triangle layer != layer mask?
							if(Triangles[checkTriangle].Regions.IsSubset(regionMask) == false)
								continue;

							// Get the triangle points.
							FPVector3 v0 = Vertices[Triangles[checkTriangle].Vertex0].Point;
							FPVector3 v1 = Vertices[Triangles[checkTriangle].Vertex1].Point;
							FPVector3 v2 = Vertices[Triangles[checkTriangle].Vertex2].Point;

							// Is the position inside the triangle on the X-Z plane?
							if(FPCollision.TriangleContainsPointInclusive(sourcePosition, v0, v1, v2)) {
	
								// Find the navmesh height at the sourcePosition (X-Z) using the triangle plane.
								long closestPointTriangleRaw = GetHeightAtTriangleRaw(sourcePosition, Triangles[checkTriangle].Normal, v0);

								// Calculate the vertical distance between the triangle and the sourcePosition.
								long distanceRaw = Math.Abs(sourcePosition.Y.RawValue - closestPointTriangleRaw);

								// See if we found a better triangle candidate.
								bool success = false;

								// If exact, we need to find the lowest vertical distance.
								if(radius.RawValue == 0 && distanceRaw < distanceToClosestTriangle2DYRaw)
									success = true;

								// If the closest point on the X-Z plane is within our vertical radius, check the distance IF it is lower.
								if(distanceRaw <= radius.RawValue && distanceRaw < distanceToClosestTriangle2DYRaw)
									success = true;

								// This is a better triangle, save it.
								if(success == true) {
									
									// Return the found triangle.
									triangle = checkTriangle;

									// We found a better triangle, so update the distance to closest triangle.
									distanceToClosestTriangleRaw = 0;
									// The outside-candidate distance is set to 0, so no merely
									// nearby triangle can replace a containing one later.
									distanceToClosestTriangle2DYRaw = distanceRaw;
									closestPosition = sourcePosition;
									// The returned point keeps the source X-Z and takes the
									// triangle plane height.
									closestPosition.Y.RawValue = closestPointTriangleRaw;
								}
							}
							// No? We are outside the triangle, maybe near though. If the radius is set, see if the point is within a radius of the triangle.
							else if(radius.RawValue > 0) {
								// Only runs when the radius is positive. The point written into
								// closestPointOnTriangle becomes the returned position for this candidate.
								FP triangleDistance = FPCollision.ClosestDistanceToTriangle(sourcePosition, v0, v1, v2, ref closestPointOnTriangle, ref barycentric);
								if(triangleDistance.RawValue < distanceToClosestTriangleRaw) {
									triangle = checkTriangle;
									distanceToClosestTriangleRaw = triangleDistance.RawValue;
									closestPosition = closestPointOnTriangle;
								}
							}
						}
					}
				}
			}

			// Return something.
			if(triangle != -1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Find a navmesh triangle for a given 2D position on the navmesh.
		/// </summary>
		/// <param name="position">World position on the navmesh</param>
		/// <param name="regionMask">The navmesh regions used for the search.</param>
		/// <param name="inclusive">Use true to find a triangle with a position on the trianlge edge, false to exlcude edges.</param>
		/// <returns>The navmesh triangle index if found. -1 otherwise.</returns>
		public int FindTriangle2D(FPVector3 position, NavMeshRegionMask regionMask, Boolean inclusive = false) {

			// Calculate the grid index for the position.
			int index = CalculateNodeGridIndex(position.X, position.Z);

			// Find the closest triangle.
			if(index >= 0 && index < TrianglesGrid.Length) {
				// Only the cell under the position is scanned. The first matching triangle is
				// returned, so a point on a shared edge (inclusive mode) gets whichever triangle
				// is listed first.
				int[] triangles = TrianglesGrid[index].Triangles;
				if (triangles != null) {
					for(int i = 0; i < triangles.Length; i++) {
						int tri = triangles[i];
						// triangle layer doesnt match with layer mask, ignore
						if(Triangles[tri].Regions.IsSubset(regionMask) == false) {
							continue;
						 }						
						if (inclusive) {
							// check if the position is inside the triangle
							if (FPCollision.TriangleContainsPointInclusive(position, Vertices[Triangles[tri].Vertex0].Point, Vertices[Triangles[tri].Vertex1].Point, Vertices[Triangles[tri].Vertex2].Point))
								return tri;

						} else {
							// check if the position is inside the triangle
							if (FPCollision.TriangleContainsPointExclusive(position, Vertices[Triangles[tri].Vertex0].Point, Vertices[Triangles[tri].Vertex1].Point, Vertices[Triangles[tri].Vertex2].Point))
								return tri;
						}
					}
				}
			}

			// Didn't find it. 
			return -1;
		}

		/// <summary>
		/// Returns true if there is the passed navmeshBorder index has compatible regions with the passed navmesh mask.
		/// </summary>
		public bool IsBorderActive(int borderIndex, NavMeshRegionMask regionMask) {
			// A border counts when its own side is the main area or inside the mask, and its
			// off-mesh side is the main area or outside the mask.
			return (Borders[borderIndex].Regions.IsMainArea || Borders[borderIndex].Regions.IsSubset(regionMask)) && 
				(Borders[borderIndex].RegionsOffmesh.IsMainArea || Borders[borderIndex].RegionsOffmesh.IsSubset(regionMask) == false);
		}

		/// <summary>
		/// Query if a 3D world position is on the navmesh.
		/// </summary>
		/// <param name="position">3D world position.</param>
		/// <param name="regionMask">Navmesh regions to search.</param>
		/// <param name="inclusive">Use true to find a position on the triangle edge, false to exclude edges.</param>
		public bool Contains(FPVector3 position, NavMeshRegionMask regionMask, Boolean inclusive = false) {
			// Try to find a triangle
			return FindTriangle2D(position, regionMask, inclusive) >= 0;
		}
		
		/// <summary>
		/// Check if there's line of sight between from a given start to destination position.
		/// Does NOT link against any pfagent component waypoints or agents.
		/// Only this navmesh is taken into account.
		/// </summary>
		/// <param name="positionStart">Start world position</param>
		/// <param name="positionDestination">Desination world position</param>
		/// <param name="triangleStart">(Optional) navmesh triangle which represents the start position. Will calculate the closest matching triangle automatically when no value is provided.</param>
		/// <param name="triangleDestination">(Optional) navmesh triangle which represents the destination position. Will calculate the closest matching triangle automatically when no value is provided.</param>
		/// <param name="regionMask">Defines the used navmesh regions.</param>
		/// <param name="considerCost">If true only neighbouring triangles are taken into account which have the same cost as the start position triangle.</param>
		/// <returns>True when destination is part of line of sight. False if it's not.</returns>
		internal bool LineOfSight(FPVector3 positionStart, FPVector3 positionDestination, NavMeshRegionMask regionMask, int triangleStart = -1, int triangleDestination = -1, Boolean considerCost = false) {

			// Identical positions are always visible, even when they are off the navmesh.
			if (positionStart.X.RawValue == positionDestination.X.RawValue && positionStart.Y.RawValue == positionDestination.Y.RawValue && positionStart.Z.RawValue == positionDestination.Z.RawValue)
				return true;

			// Find start and destination triangles
			if (triangleStart < 0) {
				// Radius 0 means a triangle must contain the position, otherwise there is no line
				// of sight.
				if (this.FindClosestTriangle(positionStart, FP._0, regionMask, out triangleStart, out _, null) == false)
					return false;
			}
			
			if (triangleDestination < 0) {
				if (this.FindClosestTriangle(positionDestination, FP._0, regionMask, out triangleDestination, out _, null) == false)
					return false;
			}
						
			// Remember the cost of the starting triangle, 
			// because we will only search other triangles which are the 
			// have the same cost.
			var cost = Triangles[triangleStart].Cost.RawValue;

			// Search Info
			int currentTriangle = triangleStart;
			int lastTriangle = -1;

			// Caps the walk at 1000 triangle steps, so a cycle in the portal graph cannot hang the
			// simulation.
			Int32 safe = 1000;
			// Walks from triangle to triangle through the portal that the start-destination line
			// passes, until the destination triangle is reached.
			while (currentTriangle != triangleDestination) {

				// reset the found flag
				Boolean neighborFound = false;

				// Loop through the neighbors. If we find one that touches the destination 
				// position, we can just return true because we know there's a connection.
				// If any other neigbor lies on the line, continue from it.
				for (int i = 0; i < Triangles[currentTriangle].Neighbors.Length; i++) {

					NavMeshPortal portal = Triangles[currentTriangle].Neighbors[i];

					// Skip the navmesh triangle if the layer doesnt match
					if (Triangles[portal.Neighbor].Regions.IsSubset(regionMask) == false)
                        continue;

					// Don't add this neighbor if the cost doesn't match.
					if (considerCost && Triangles[portal.Neighbor].Cost.RawValue != cost)
						continue;

					// Don't add the triangle we just checked.
					if (portal.Neighbor == lastTriangle)
						continue;

					// Did we find a triangle connection to the destination position?
					if ((positionDestination.X.RawValue == Vertices[portal.LeftVertex].Point.X.RawValue && 
							positionDestination.Y.RawValue == Vertices[portal.LeftVertex].Point.Y.RawValue && 
							positionDestination.Z.RawValue == Vertices[portal.LeftVertex].Point.Z.RawValue) 
						|| 
						(positionDestination.X.RawValue == Vertices[portal.RightVertex].Point.X.RawValue && 
							positionDestination.Y.RawValue == Vertices[portal.RightVertex].Point.Y.RawValue && 
							positionDestination.Z.RawValue == Vertices[portal.RightVertex].Point.Z.RawValue)) {
						return true;
					}	

					// For speeeeeeeeeed!
					long triARaw = PathFinder.CalculateTriangleArea(ref positionStart, ref Vertices[portal.LeftVertex].Point, ref positionDestination);
					long triBRaw = PathFinder.CalculateTriangleArea(ref positionStart, ref Vertices[portal.RightVertex].Point, ref positionDestination);

					// Is the destination position on this neighbor?
					if (triARaw >= 0 && triBRaw <= 0) {

						// Yes, so we found another neighbor.
						lastTriangle = currentTriangle;
						// lastTriangle stops the walk from stepping straight back through the
						// portal it came in by.
						currentTriangle = portal.Neighbor;
						neighborFound = true;
						break;
					}
				}

				// This triangle is a dead-end, so we can't get there. 
				if (neighborFound == false) {
					// When no active portal crosses the line, the line leaves the usable mesh.
					return false;
				}

				if ((safe -= 1) <= 0) {
					Log.Warn($"Triggered safeguard to prevent infinite loop inside NavMesh.LineOfSight() checking start:{positionStart} dest:{positionDestination} triangleStart:{triangleStart} triangleDest:{triangleDestination}");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Pulls back the desired position with a given correction into the navmesh from the passed origin position.
		/// </summary>
		/// <param name="position">Starting position which is considered on the navmesh.</param>
		/// <param name="newPosition">The new position with includes a certain movement.</param>
		/// <param name="correction">How much correction is applied between the sampled navmesh position and the actual agent position.</param>
		/// <param name="regionMask">Which navmesh regions are considered.</param>
		/// <param name="mailbox">A mailbox can provide an already filled border check to avoid duplicate border checks.</param>
		/// <returns>The newly corrected position which is still on or inside the navmesh.</returns>
		internal FPVector2 MovePositionIntoNavmesh(FPVector2 position, FPVector2 newPosition, FP correction, NavMeshRegionMask regionMask, MailboxSet8 mailbox) {

			// 2D vectors carry world Z in their Y component.
			long sourcePosXRaw = position.X.RawValue;
			long sourcePosZRaw = position.Y.RawValue;
			long newPosXRaw = newPosition.X.RawValue;
			long newPosZRaw = newPosition.Y.RawValue;

			// Default bounds of our grid selection.
			long gridMaxX = -WorldOffset.X.RawValue + Math.Max(sourcePosXRaw, newPosXRaw);
			long gridMinX = -WorldOffset.X.RawValue + Math.Min(sourcePosXRaw, newPosXRaw);
			long gridMaxZ = -WorldOffset.Y.RawValue + Math.Max(sourcePosZRaw, newPosZRaw);
			long gridMinZ = -WorldOffset.Y.RawValue + Math.Min(sourcePosZRaw, newPosZRaw);

			// Convert to the gridNode indices.
			gridMaxX = (gridMaxX >> 16) / GridNodeSize;
			// Each bound is clamped on one side only: the larger index from above, the smaller
			// index from below.
			if (gridMaxX >= GridSizeX) 
				gridMaxX = GridSizeX - 1;
			
			gridMinX = (gridMinX >> 16) / GridNodeSize;
			if (gridMinX < 0) 
				gridMinX = 0;
			
			gridMaxZ = (gridMaxZ >> 16) / GridNodeSize;
			if (gridMaxZ >= GridSizeY) 
				gridMaxZ = GridSizeY - 1;
			
			gridMinZ = (gridMinZ >> 16) / GridNodeSize;
			if (gridMinZ < 0) 
				gridMinZ = 0;
			
			Boolean pushedBack = false; // Push back information
			// The containment test is done lazily and at most once, and only when at least one
			// active border is found in the cells.
			Boolean testRadius = false; // Did we already test if the new position is inside the navmesh?
			Boolean outsideMesh = false; // Is the new position outside the navmesh?
			long pushBackXRaw = 0, pushBackZRaw = 0; // Find a push back vector for the new position outside the navmesh 
			long borderClosestDistanceRaw = FP.UseableMax.RawValue; // The distance to the closest border.

			// Search for all borders in the relevant grid buckets.
			mailbox?.StartSearch();

			for (long iX = gridMinX; iX <= gridMaxX; iX++) {
				for (long iZ = gridMinZ; iZ <= gridMaxZ; iZ++) {
					// Get the Border Triangles in this grid.
					long gridIndex = iX + iZ * GridSizeX;
					// The cell range comes from the box spanned by the old and new positions, so
					// only borders near the movement are tested.
					for (int j = 0; j < BorderGrid[gridIndex].Borders.Length; j++) {
						int borderId = BorderGrid[gridIndex].Borders[j];

						// Only check borders that have not been checked yet
						if (mailbox != null && mailbox.AlreadyChecked(borderId)) {
							continue;
						}

						// Determine if the border is active in this navmesh region. 
						if (IsBorderActive(borderId, regionMask) == false) {
							continue;
						}

						// 2D space is set by X and Z - hence the vector components y is for Z.
						var v0 = new FPVector2();
						v0.X.RawValue = Borders[borderId].V0.X.RawValue;
						v0.Y.RawValue = Borders[borderId].V0.Z.RawValue;
						var v1 = new FPVector2();
						v1.X.RawValue = Borders[borderId].V1.X.RawValue;
						v1.Y.RawValue = Borders[borderId].V1.Z.RawValue;

						// Test inside when necessary
						if (!testRadius) {
							testRadius = true;
							// XOY lifts the 2D point to X-Z, and Contains tests it in 2D only.
							outsideMesh = this.Contains(newPosition.XOY, regionMask) == false;
						}

						// Only push back positions outside of the navmesh
						if (outsideMesh == true) {
							FPVector2 result = FPCollision.ClosestPointOnSegment(newPosition, v0, v1);

							long dXRaw = result.X.RawValue - newPosXRaw;
							long dZRaw = result.Y.RawValue - newPosZRaw;
							// Squared distance in FP raw form is enough for comparing, so no
							// square root is taken.
							long distRaw = (dXRaw * dXRaw >> 16) + (dZRaw * dZRaw >> 16);

							if (distRaw < borderClosestDistanceRaw) {
								// Remember the push back towards the closest border point
								// to the new position.
								pushedBack = true;
								borderClosestDistanceRaw = distRaw;
								pushBackXRaw = dXRaw;
								pushBackZRaw = dZRaw;
							}
						}
					}
				}
			}

			// Inside the mesh, or with no active border in the cells, the new position is returned
			// unchanged.
			if (pushedBack == false) {
				return newPosition;
			}

			var pushedPosition = new FPVector2();
			// Moves the new position onto the closest point of the nearest border.
			pushedPosition.X.RawValue = newPosition.X.RawValue + pushBackXRaw;
			pushedPosition.Y.RawValue = newPosition.Y.RawValue + pushBackZRaw;
			
			// A correction below 1 applies only part of the push. Example: 0.25 moves a quarter of
			// the way to the border. A correction of 1 or more applies the full push.
			if (correction < FP._1) {
				return FPVector2.Lerp(newPosition, pushedPosition, correction);
			} else {
				return pushedPosition;
			}
		}

		/// <summary>
		/// Serializes the NavMesh from a given binary stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="write"></param>
		public void Serialize(ByteStream stream, Boolean write) {
			// This order defines the binary layout. Reading and writing must keep the same
			// sequence of arrays.
			Triangles = stream.SerializeArrayLength(write, Triangles);
			if (Triangles != null) {
				for (int i = 0; i < Triangles.Length; i++) {
					Triangles[i].Serialize(stream, write);
				}
			}
			TrianglesGrid = stream.SerializeArrayLength(write, TrianglesGrid);
			if (TrianglesGrid != null) {
				for (int i = 0; i < TrianglesGrid.Length; i++) {
					TrianglesGrid[i].Serialize(stream, write);
				}
			}
			Vertices = stream.SerializeArrayLength(write, Vertices);
			if (Vertices != null) {
				for (int i = 0; i < Vertices.Length; i++) {
					Vertices[i].Serialize(stream, write);
				}
			}
			BorderGrid = stream.SerializeArrayLength(write, BorderGrid);
			if (BorderGrid != null) {
				for (int i = 0; i < BorderGrid.Length; i++) {
					BorderGrid[i].Serialize(stream, write);
				}
			}
			TrianglesCenterGrid = stream.SerializeArrayLength(write, TrianglesCenterGrid);
			if (TrianglesCenterGrid != null) {
				for (int i = 0; i < TrianglesCenterGrid.Length; i++) {
					TrianglesCenterGrid[i].Serialize(stream, write);
				}
			}
			Borders = stream.SerializeArrayLength(write, Borders);
			if (Borders != null) {
				for (int i = 0; i < Borders.Length; i++) {
					Borders[i].Serialize(stream, write);
				}
			}
			Links = stream.SerializeArrayLength(write, Links);
			if (Links != null) {
				// The link count must fit in a short.
				Assert.Always(Links.Length <= short.MaxValue);
				for (int i = 0; i < Links.Length; i++) {
					Links[i].Serialize(stream, write);
				}
			}
		}
	}
}
