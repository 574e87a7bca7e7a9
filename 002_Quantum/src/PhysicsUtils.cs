/*
 * Static helpers for 2D physics queries. The layer helpers form a chain: LayerFromIndex turns one
 * index into a bit, LayerMaskFromCollisionLayersGroup ORs those bits for a group, and the
 * config-based helpers apply this to groups read from the frame's SimulationConfig. Other methods
 * classify ground, slopes and walls by their normal vectors. The TryGet methods read a layer or
 * material from an entity's collider or a hit. The rest are value-only geometry tests and the
 * combining of two physics values. Nothing is cached; each call rebuilds its masks from the
 * config.
 */
using Photon.Deterministic;
using System;
namespace Quantum
{
    public class PhysicsUtils
    {
        #region Layers

        /// <summary>
        /// Index -1 maps to an empty mask, so it never overlaps any group. Any other index becomes
        /// a single bit, e.g. 3 → 8.
        /// </summary>
        public static int LayerFromIndex(int layerIndex)
        {
            // -1 index is default layer for quantum.
            if (layerIndex == -1)
            {
                return 0;
            }

            int layer = 1 << layerIndex;
            return layer;    
        }

        /// <summary>
        /// A null or empty group yields 0, and duplicate entries are harmless under OR. Example:
        /// indices 0 and 3 give 1 | 8 = 9.
        /// </summary>
        public static int LayerMaskFromCollisionLayersGroup(CollisionLayer[] layersGroup)
        {
            if (layersGroup == null || layersGroup.Length == 0)
            {
                return 0;
            }

            int layers = 0;

            for (int i = 0; i < layersGroup.Length; ++i)
            {
                layers |= LayerFromIndex(layersGroup[i].LayerIndex);
            }

            return layers;
        }

        public static bool IsLayerIndexInCollisionLayersGroup(int layerIndex, CollisionLayer[] layersGroup)
        {
            // Convert to LayerMask.
            int layerFromIndex = LayerFromIndex(layerIndex);
            // The mask is rebuilt on every call. An index of -1 maps to 0, so it never matches.
            int layerMaskFromCollisionLayersGroup = LayerMaskFromCollisionLayersGroup(layersGroup);

            // Check if layerFromIndex is contained in layersGroupMask.
            return (layerFromIndex & layerMaskFromCollisionLayersGroup) != 0;
        }

        public static bool IsThinPlatformLayer(Frame frame, int layerIndex)
        {
            SimulationConfig config = frame.SimulationConfig;
            return IsLayerIndexInCollisionLayersGroup(layerIndex, config.ThinPlatformLayers);
        }

        /// <summary>
        /// Ground layers alone when thin platforms are ignored; otherwise the ground and
        /// thin-platform masks are combined.
        /// </summary>
        public static int GetFloorLayerMask(Frame frame, bool ignoreThinPlatforms)
        {
            SimulationConfig config = frame.SimulationConfig;
            int groundLayersMask = LayerMaskFromCollisionLayersGroup(config.GroundLayers);
            if (ignoreThinPlatforms)
            {
                return groundLayersMask;
            }
            int thinPlatformLayersMask = LayerMaskFromCollisionLayersGroup(config.ThinPlatformLayers);
            return groundLayersMask | thinPlatformLayersMask;
        }

        public static int GetDefaultLayerMask(Frame frame)
        {
            SimulationConfig config = frame.SimulationConfig;
            return LayerMaskFromCollisionLayersGroup(config.DefaultCollisionLayer);
        }

        #endregion

        #region Linecast

        public static bool LinecastIntersectsSurface(FPVector2 hitPoint, FPVector2 endPoint, FPVector2 surfaceNormal)
        {
            // dir points from the end point back to the hit. A dot product ≥ 0 means the linecast
            // ends on or behind the surface. Example: normal (0,1), hit (0,0) and end (0,-1) gives
            // dot 1, so true; an end at (0,1) gives false.
            FPVector2 dir = hitPoint - endPoint;

            if (FPVector2.Dot(dir, surfaceNormal) < FP._0)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Ground

        public static bool IsValidGround(FPVector2 groundNormal, PhysicsData physicsData)
        {
            // Steeper surfaces have a smaller normal Y. A value equal to MinSlopeNormal still
            // counts as ground, e.g. flat ground (0,1).
            if (groundNormal.Y < physicsData.MinSlopeNormal)
            {
                return false;
            }
            return true;
        }

        public static bool IsGoingDownSlope(FP xVelocitySign, FPVector2 groundNormal)
        {
            // Normals with |X| ≤ 0.05 count as flat. A normal leaning toward +X means the ground
            // descends toward +X, so its sign matching the velocity sign means moving downhill.
            if (FPMath.Abs(groundNormal.X) > FP._0_05 && FPMath.SignZero(groundNormal.X) == xVelocitySign)
            {
                return true;
            }
            return false;
        }

        public static bool IsGoingUpSlope(FP xVelocitySign, FPVector2 groundNormal)
        {
            // xVelocitySign is compared with a SignZero result. A zero sign never equals the
            // normal's non-zero sign, so on any tilted ground this reports up-slope.
            if (FPMath.Abs(groundNormal.X) > FP._0_05 && FPMath.SignZero(groundNormal.X) != xVelocitySign)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Walls

        public static bool IsValidWall(FPVector2 wallNormal, PhysicsData physicsData, bool WallJumpCheck = false)
        {
            // When checking on walljump, the collider returned is stretched, which means the normal is different.
            // That's why we need to compare on a different threshold.
            if (WallJumpCheck)
            {
                return IsValidWall(wallNormal, physicsData.MinWallNormal);
            }
            
            // Regular checks use a fixed 0.2 threshold rather than the configured MinWallNormal.
            return IsValidWall(wallNormal, FP._0_20);
        }

        public static bool IsValidWall(FPVector2 wallNormal, FP minWallNormal)
        {
            // |X| equal to the threshold still counts as a wall. Example: normal (0.1, 0.99) with
            // threshold 0.2 is rejected.
            if (FPMath.Abs(wallNormal.X) < minWallNormal)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Thin Platforms

        public static FPVector2 CalculateSurfaceSlideVector(FPVector2 surfaceNormal, FPVector2 slideDirection)
        {
            // The normal rotated 90° counterclockwise, with the normal's length. Example: normal
            // (0,1) gives (-1,0), and a slideDirection of (0,-1) has dot -1, so it is flipped to
            // (1,0).
            FPVector2 slideVector = new FPVector2(-surfaceNormal.Y, surfaceNormal.X);

            if (FPVector2.Dot(surfaceNormal, slideDirection) < FP._0)
            {
                slideVector *= -FP._1;
            }

            return slideVector;
        }

        #endregion

        #region Collider

        public static unsafe bool TryGetCollisionLayer(Frame frame, EntityRef entity, out int layer)
        {
            // On failure the layer stays -1, which LayerFromIndex maps to an empty mask.
            layer = -1;
            if (EntityUtils.TryGetPhysicsCollider(frame, entity, out PhysicsCollider2D* physicsCollider))
            {
                layer = physicsCollider->Layer;
                return true;
            }
            return false;
        }

        public static unsafe bool TryGetCollisionLayer(Frame frame, Physics2D.Hit? hit, out int layer)
        {
            layer = -1;
            if (hit != null)
            {
                // A static map collider takes priority; only then is the hit entity's collider
                // checked. A null hit returns false.
                if (hit.Value.TryGetStaticCollider(frame, out MapStaticCollider2D mapColl))
                {
                    layer = mapColl.Layer;
                    return true;
                }

                if (EntityUtils.TryGetPhysicsCollider(frame, hit.Value.Entity, out PhysicsCollider2D* physicsCollider))
                {
                    layer = physicsCollider->Layer;
                    return true;
                }
            }
            return false;
        }

        public static unsafe bool TryGetPhysicsMaterial(Frame frame, EntityRef entity, out AssetRefPhysicsMaterial physicsMaterial)
        {
            // Returns false with a default material reference when the entity has no collider.
            physicsMaterial = default;
            if (EntityUtils.TryGetPhysicsCollider(frame, entity, out PhysicsCollider2D* physicsCollider))
            {
                physicsMaterial = physicsCollider->Material;
                return true;
            }
            return false;
        }

        #endregion

        #region Movements

        public static FPVector2 RelativeMovement(FPVector2 currentPosition, FPVector2 previousPosition)
        {
            return currentPosition - previousPosition;
        }

        #endregion

        #region Circles

        public static bool CirclesIntersect(FPVector2 centerA, FP radiusA, FPVector2 centerB, FP radiusB)
        {
            // Squared distance is compared with the squared radius sum, which avoids a square
            // root. Example: centers (0,0) and (3,4) with radii 2 and 3 give 25 ≤ 25, so true
            // (touching counts).
            FP differenceX = (centerA.X - centerB.X);
            differenceX *= differenceX;

            FP differenceY = (centerA.Y - centerB.Y);
            differenceY *= differenceY;

            FP addedRadius = (radiusA + radiusB);
            addedRadius *= addedRadius;

            if ((differenceX + differenceY) <= addedRadius)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Polygons

        public static bool PointInPolygon(FPVector2 point, FPVector2[] vertices)
        {
            int xCrossings = 0;

            for (int i = 0; i < vertices.Length; i++)
            {
                FPVector2 vertice1 = vertices[i];
                // The modulo wraps the last vertex back to the first, which closes the polygon. An
                // empty array gives 0 crossings and returns false.
                FPVector2 vertice2 = vertices[(i + 1) % vertices.Length];

                // Casts a ray toward +X and counts edge crossings. The half-open test counts a
                // vertex at exactly point.Y once and skips horizontal edges, which keeps the
                // division below non-zero. Example: square (0,0),(2,0),(2,2),(0,2) with point
                // (1,1) crosses only the x=2 edge, an odd count, so inside.
                if ((vertice1.Y <= point.Y && vertice2.Y > point.Y) || (vertice1.Y > point.Y && vertice2.Y <= point.Y))
                {
                    FP t = (point.Y - vertice1.Y) / (vertice2.Y - vertice1.Y);

                    if (point.X < (vertice1.X + t * (vertice2.X - vertice1.X)))
                    {
                        xCrossings++;
                    }
                }
            }

            if (xCrossings % 2 != 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        public static FP GetCombinedPhysicsValue(FP physicsValueA, FP physicsValueB, PhysicsCombineFunction combineFunction)
        {
            switch (combineFunction)
            {
                case PhysicsCombineFunction.Max:
                    return FPMath.Max(physicsValueA, physicsValueB);

                case PhysicsCombineFunction.Min:
                    return FPMath.Min(physicsValueA, physicsValueB);

                case PhysicsCombineFunction.Average:
                    // Example: 0.2 and 0.6 average to 0.4. Any unlisted function returns
                    // physicsValueA unchanged.
                    return (physicsValueA + physicsValueB) / 2;

                case PhysicsCombineFunction.Multiply:
                    return physicsValueA * physicsValueB;

                default:
                    return physicsValueA;
            }
        }
    }
}
