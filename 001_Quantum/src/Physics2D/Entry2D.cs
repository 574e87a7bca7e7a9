/*
 * Holds the per-collider record for the 2D physics step. It keeps raw pointers to an entity's
 * collider, shape, body, transform, joints and callbacks, plus derived data such as the integer
 * AABB, rotated center of mass and compound-root link. Static helpers compute a support offset for
 * a direction, optionally predicted over a time step from the body's velocities, and an integer
 * AABB from shape and rotation. IntegrateVelocity advances the transform from the body's
 * velocities and applies drag. All arithmetic uses raw fixed-point values: the product of two raw
 * values is shifted right by 16 to return to raw scale.
 */
using System.Runtime.CompilerServices;
using Photon.Deterministic;

namespace Quantum.Physics2D
{
    internal unsafe struct Entry2D
    {
        public int                 Index;
        public bool                Ignore;
        public EntityRef           Ref;

        public PhysicsCollider2D*  Collider;
        public Shape2D*            Shape;
        public PhysicsBody2D*      Body;
        public Transform2D*        Transform2D;
        public Transform2DVertical* Transform2DVertical;
        public PhysicsJoints2D*    Joints;
        public int                 JointSolverDataIndex;
        public PhysicsCallbacks2D* Callbacks;
        /// <summary>
        /// These two flags are set and read outside this struct.
        /// </summary>
        public bool                HasStaticTriggerCallbacks;
        public bool                HasDynamicTriggerCallbacks;
        public bool                ShouldIntegrateVelocity;
        public bool                HasDynamicBody;
        
        /// <summary>
        /// Read through UseCCD, which redirects compound children to their root's flag.
        /// </summary>
        internal bool              _useCCD;
        internal FP                _firstTimeOfImpact;
        public bool UseCCD
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => CompoundRootIndex < 0 ? _useCCD : CompoundRoot->_useCCD;
        }

        /// <summary>
        /// Storing the index plus one makes a zero-initialised entry read as CompoundRootIndex -1,
        /// meaning "no compound root".
        /// </summary>
        int _compoundRootIndexPlusOne;
        public int CompoundRootIndex
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _compoundRootIndexPlusOne - 1;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => _compoundRootIndexPlusOne = value + 1;
        }

        Entry2D* _compoundRoot;
        public Entry2D* CompoundRoot
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // The XOR asserts that the pointer is null exactly when the index is negative, so
                // the pointer and the index must stay in step.
                Assert.Check(_compoundRoot == null ^ CompoundRootIndex >= 0, "Root: {0}, Root Index: {1}", _compoundRoot == null ? -1 : _compoundRoot->Index, CompoundRootIndex);
                return _compoundRoot;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // The check compares the new pointer against the current index, so
                // CompoundRootIndex must be set before assigning CompoundRoot.
                Assert.Check(value == null ^ CompoundRootIndex >= 0, "Root: {0}, Root Index: {1}", value == null ? -1 : value->Index, CompoundRootIndex);
                _compoundRoot = value;
            }
        }

        public Island2D*           Island;
        public PolygonData         Polygon;
        public NarrowData2D        Narrow;
        public IntAABB             AABB;
        public int                 BucketStart;
        public int                 BucketEnd;
        public int                 BucketIncrement;
        public int                 StaticColliderIndex;
        public FPVector2 AccumulatedCorrection;
        
        /// <summary>
        /// Rotated center of mass used for simulating dynamic bodies that have rotation and their center of mass offset from transform.
        /// </summary>
        public FPVector2 RotatedCenterOfMass;
        
        /// <summary>
        /// Address, not a ref.
        /// </summary>
        internal long SolverImpulsesAdr;
        
        public bool IsDynamic
        {
            // An entry with a default EntityRef is treated as not dynamic.
            get => Ref != default;
        }

        /// <summary>
        /// Resolves CompoundRoot from CompoundRootIndex through the scene. Entries without a root
        /// return early and keep a null pointer.
        /// </summary>
        public void Init(Scene2D* scene)
        {
            if (CompoundRootIndex < 0)
                return;
            
            CompoundRoot = scene->GetEntryUnchecked(CompoundRootIndex);
        }

        /// <summary>
        /// Useful when simulating an entry and needing to know what the other entry is doing.
        /// For example if the other entry is rotating then support direction would be influenced by that at simulation time.
        /// </summary>
        public static void GetSupportOffset(Entry2D* entry, FPVector2 worldDir, out FPVector2 supportOffset, FP? deltaTime = null, int dtShift = 0)
        {
            var shape = entry->Shape;

            switch (shape->_type)
            {
                case Shape2DType.Circle:
                {
                    var centerOfMass = entry->RotatedCenterOfMass;
                    if (deltaTime.HasValue && entry->HasDynamicBody && (centerOfMass.X.RawValue != 0 || centerOfMass.Y.RawValue != 0))
                    {
                        var deltaAngle = default(FP);
                        // Operator precedence makes this a shift by (16 + dtShift), so each unit
                        // of dtShift halves the time step. For example, dtShift 1 predicts over
                        // dt/2.
                        deltaAngle.RawValue = entry->Body->AngularVelocity.RawValue * deltaTime.Value.RawValue >> 16 + dtShift;
                        FPMath.SinCosRaw(deltaAngle, out var sin, out var cos);

                        // rotate the center of mass by the delta rotation and take the displacement
                        supportOffset.X.RawValue = (centerOfMass.X.RawValue * cos >> 16) - (centerOfMass.Y.RawValue * sin >> 16);
                        supportOffset.Y.RawValue = (centerOfMass.X.RawValue * sin >> 16) + (centerOfMass.Y.RawValue * cos >> 16);
                        supportOffset.X.RawValue = centerOfMass.X.RawValue - supportOffset.X.RawValue;
                        supportOffset.Y.RawValue = centerOfMass.Y.RawValue - supportOffset.Y.RawValue;
                    }
                    else
                    {
                        // A circle's support offset carries no rotation term unless it spins about
                        // an off-center mass. Linear motion is still added after the switch.
                        supportOffset = default;
                    }
                    break;
                }
                case Shape2DType.Box:
                {
                    var extents = shape->Box._extents;

                    var sin = entry->Narrow.RotSin.RawValue;
                    var cos = entry->Narrow.RotCos.RawValue;
                    // At this point supportOffset holds the direction in the box's local frame,
                    // not an offset. The sin and cos values come back advanced by any predicted
                    // rotation.
                    entry->ComputeLocalDirectionAndCentroidOffset(ref worldDir, ref sin, ref cos, out supportOffset, out var centroidOffset, deltaTime, dtShift);

                    // correct supportOffset with extents, signs
                    if (supportOffset.X.RawValue < 0) extents.X.RawValue = -extents.X.RawValue;
                    if (supportOffset.Y.RawValue < 0) extents.Y.RawValue = -extents.Y.RawValue;

                    // Rotates the chosen corner back to world space and adds the shift caused by
                    // rotation about the center of mass.
                    supportOffset.X.RawValue = centroidOffset.X.RawValue + (extents.X.RawValue * cos >> 16) - (extents.Y.RawValue * sin >> 16);
                    supportOffset.Y.RawValue = centroidOffset.Y.RawValue + (extents.X.RawValue * sin >> 16) + (extents.Y.RawValue * cos >> 16);

                    break;
                }
                case Shape2DType.Edge:
                {
                    var extent = shape->Edge.Extent;

                    var sin = entry->Narrow.RotSin.RawValue;
                    var cos = entry->Narrow.RotCos.RawValue;
                    entry->ComputeLocalDirectionAndCentroidOffset(ref worldDir, ref sin, ref cos, out supportOffset, out var centroidOffset, deltaTime, dtShift);

                    // correct supportOffset with the extent, use sign
                    if (supportOffset.X.RawValue < 0) extent.RawValue = -extent.RawValue;
                    supportOffset.X.RawValue = centroidOffset.X.RawValue + (extent.RawValue * cos >> 16);
                    supportOffset.Y.RawValue = centroidOffset.Y.RawValue + (extent.RawValue * sin >> 16);

                    break;
                }
                case Shape2DType.Polygon:
                {
                    var sin = entry->Narrow.RotSin.RawValue;
                    var cos = entry->Narrow.RotCos.RawValue;
                    entry->ComputeLocalDirectionAndCentroidOffset(ref worldDir, ref sin, ref cos, out var localDir, out var centroidOffsetRotated, deltaTime, dtShift);

                    // get the local polygon support
                    localDir = FPVector2.CalculatePolygonLocalSupport(entry->Polygon.Vertices, entry->Polygon.VerticesCount, ref localDir);

                    // correct supportOffset with the rotated independent support
                    supportOffset.X.RawValue = centroidOffsetRotated.X.RawValue + ((localDir.X.RawValue * cos >> 16) - (localDir.Y.RawValue * sin >> 16));
                    supportOffset.Y.RawValue = centroidOffsetRotated.Y.RawValue + ((localDir.X.RawValue * sin >> 16) + (localDir.Y.RawValue * cos >> 16));

                    break;
                }
                default:
                    // Shape types without a case here, including compound shapes, throw instead of
                    // returning an offset.
                    throw new System.ArgumentOutOfRangeException();
            }

            // Adds the linear displacement over the time step, velocity times dt scaled by
            // dtShift. Static or non-dynamic entries and calls without a time step skip this.
            if (deltaTime.HasValue && entry->HasDynamicBody)
            {
                var dt = deltaTime.Value.RawValue;
                var vel = entry->Body->Velocity;

                supportOffset.X.RawValue += vel.X.RawValue * dt >> 16 + dtShift;
                supportOffset.Y.RawValue += vel.Y.RawValue * dt >> 16 + dtShift;
            }
        }

        /// <summary>
        /// Translate world dir into entry's sim space based on any velocity entry might have.
        /// Used with shapes that return a support offset from a non-zero centroid.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void ComputeLocalDirectionAndCentroidOffset(ref FPVector2 worldDir, ref long sinRaw, ref long cosRaw, out FPVector2 localDir, out FPVector2 centroidOffset, FP? deltaTime = null, int dtShift = 0)
        {
            centroidOffset = default;
            // Prediction applies only to a dynamic body that is spinning with a nonzero time step.
            // Otherwise the centroid offset stays zero and the current rotation is used unchanged.
            if (deltaTime.HasValue && deltaTime.Value.RawValue != 0 && HasDynamicBody && Body->AngularVelocity.RawValue != 0)
            {
                var body = Body;

                var deltaAngVel = default(FP);
                deltaAngVel.RawValue = body->AngularVelocity.RawValue * deltaTime.Value.RawValue >> 16 + dtShift;
                FPMath.SinCosRaw(deltaAngVel, out var deltaSin, out var deltaCos);

                var offset = default(FPVector2);
                // Vector from the narrow-phase position to the world center of mass. Rotating the
                // shape about that point moves its position by this vector minus its rotated copy.
                offset.X.RawValue = RotatedCenterOfMass.X.RawValue + this.Transform2D->Position.X.RawValue - Narrow.Position.X.RawValue;
                offset.Y.RawValue = RotatedCenterOfMass.Y.RawValue + this.Transform2D->Position.Y.RawValue - Narrow.Position.Y.RawValue;

                if (offset.X.RawValue != 0 || offset.Y.RawValue != 0)
                {
                    centroidOffset.X.RawValue = (offset.X.RawValue * deltaCos >> 16) - (offset.Y.RawValue * deltaSin >> 16);
                    centroidOffset.Y.RawValue = (offset.X.RawValue * deltaSin >> 16) + (offset.Y.RawValue * deltaCos >> 16);

                    centroidOffset.X.RawValue = offset.X.RawValue - centroidOffset.X.RawValue;
                    centroidOffset.Y.RawValue = offset.Y.RawValue - centroidOffset.Y.RawValue;
                }

                // Calculate the new sin / cos - add the delta rotation
                var sin = sinRaw;
                var cos = cosRaw;

                // Angle-addition formulas turn the current sin and cos into those of the rotation
                // advanced by the predicted delta angle.
                sinRaw = (sin * deltaCos >> 16) + (cos * deltaSin >> 16);
                cosRaw = (cos * deltaCos >> 16) - (sin * deltaSin >> 16);
            }

            // Use the SAT normals to find the edge extent of the other shape when in the direction of this separation axis.
            localDir.X.RawValue = (worldDir.X.RawValue * cosRaw >> 16) + (worldDir.Y.RawValue * sinRaw >> 16);
            localDir.Y.RawValue = (worldDir.Y.RawValue * cosRaw >> 16) - (worldDir.X.RawValue * sinRaw >> 16);
        }

        // Assumes Local and Global Transform are valid
        public static void CalculateRotatedCenterOfMass(Entry2D* entry, FP? overrideRot)
        {
            // Kinematic bodies and entries without a body are excluded by this assertion.
            Assert.Check(entry->Body != null && (entry->Body->Config & PhysicsBody2D.ConfigFlags.IsKinematic) == 0);
            
            var localCenter = entry->Body->CenterOfMass;
            // A zero local center returns without touching RotatedCenterOfMass, so whatever value
            // it already holds is kept.
            if (localCenter.X.RawValue == 0 && localCenter.Y.RawValue == 0) return;

            long sin, cos;
            // overrideRot supplies a rotation other than the one cached in Narrow, which is the
            // default.
            if (overrideRot.HasValue) FPMath.SinCosRaw(overrideRot.Value, out sin, out cos);
            else
            {
                sin = entry->Narrow.RotSin.RawValue;
                cos = entry->Narrow.RotCos.RawValue;
            }

            entry->RotatedCenterOfMass.X.RawValue = ((localCenter.X.RawValue * cos) >> 16) - ((localCenter.Y.RawValue * sin) >> 16);
            entry->RotatedCenterOfMass.Y.RawValue = ((localCenter.X.RawValue * sin) >> 16) + ((localCenter.Y.RawValue * cos) >> 16);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void IntegrateVelocity(FP dt, PhysicsSceneSettings* settings, bool applyMinVelThreshold = true, bool integrateAngVel = true)
        {
            Assert.Check(HasDynamicBody);
            
            // Tiny velocity components are zeroed before they move the transform, so bodies below
            // the thresholds do not drift.
            if (applyMinVelThreshold) ApplyMinVelocityIntegration(settings);
            
            // Integrate velocity from [Forces]
            Transform2D->Position.X.RawValue += Body->Velocity.X.RawValue * dt.RawValue >> 16;
            Transform2D->Position.Y.RawValue += Body->Velocity.Y.RawValue * dt.RawValue >> 16;
            if (integrateAngVel && (Body->Config & PhysicsBody2D.ConfigFlags.FreezeRotation) == 0)
            {
                // Rotation is integrated only when the body's rotation is not frozen. The position
                // update above runs in either case.
                Transform2D->Rotation.RawValue += Body->AngularVelocity.RawValue * dt.RawValue >> 16;
                
                if ((Body->CenterOfMass.X.RawValue != 0) || Body->CenterOfMass.Y.RawValue != 0)
                {
                    var localCenter = Body->CenterOfMass;

                    FPMath.SinCosRaw((Transform2D->Rotation), out var sin, out var cos);
                    // Moves the transform to the world center of mass, then steps back by the
                    // center rotated at the new angle. The body therefore turns about its center
                    // of mass rather than its transform origin.
                    Transform2D->Position.X.RawValue += RotatedCenterOfMass.X.RawValue;
                    Transform2D->Position.Y.RawValue += RotatedCenterOfMass.Y.RawValue;
                    RotatedCenterOfMass.X.RawValue = ((localCenter.X.RawValue * cos) >> 16) - ((localCenter.Y.RawValue * sin) >> 16);
                    RotatedCenterOfMass.Y.RawValue = ((localCenter.X.RawValue * sin) >> 16) + ((localCenter.Y.RawValue * cos) >> 16);
                    Transform2D->Position.X.RawValue -= RotatedCenterOfMass.X.RawValue;
                    Transform2D->Position.Y.RawValue -= RotatedCenterOfMass.Y.RawValue;
                }

                // Angular drag scales angular velocity by 1 - dt * drag. For example, dt 1/60 with
                // drag 6 gives 0.9.
                var factor = FP._1.RawValue - (dt.RawValue * Body->AngularDrag.RawValue >> 16);
                Body->AngularVelocity.RawValue = Body->AngularVelocity.RawValue * factor >> 16;
            }
            
            // Drag
            var df = FP.RAW_ONE - (dt.RawValue * Body->Drag.RawValue >> 16);
            Body->Velocity.X.RawValue = Body->Velocity.X.RawValue * df >> 16;
            Body->Velocity.Y.RawValue = Body->Velocity.Y.RawValue * df >> 16;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void ApplyMinVelocityIntegration(PhysicsSceneSettings* settings)
        {
            Assert.Check(HasDynamicBody);
            
            var linThresh = settings->MinLinearIntegration.RawValue;
            var angThresh = settings->MinAngularIntegration.RawValue;
            var body = Body;
            var vel = body->Velocity;
            var angVel = body->AngularVelocity;

            // The comparisons are strict, so a component exactly equal to the threshold is kept. A
            // threshold of zero never zeroes anything.
            if (vel.X.RawValue < linThresh && vel.X.RawValue > -linThresh)
                body->Velocity.X.RawValue = 0;
            if (vel.Y.RawValue < linThresh && vel.Y.RawValue > -linThresh)
                body->Velocity.Y.RawValue = 0;
            if (angVel.RawValue < angThresh && angVel.RawValue > -angThresh)
                body->AngularVelocity.RawValue = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ComputeEntryAabb(Shape2D* shape, NarrowData2D* narrow, IntAABB* aabb, bool optimizePolyAabb = false, PolygonCollider polyCollider = null)
        {
            var pos = narrow->Position;
            var sin = narrow->RotSin.RawValue;
            var cos = narrow->RotCos.RawValue;

            switch (shape->_type)
            {
                case Shape2DType.Box:
                {
                    var ext = shape->Box.Extents;
                    var x1 = ext.X.RawValue * cos >> 16;
                    var x0 = ext.X.RawValue * sin >> 16;
                    var y1 = ext.Y.RawValue * cos >> 16;
                    var y0 = ext.Y.RawValue * sin >> 16;

                    // These are the world X and Y offsets of two adjacent rotated corners; the
                    // other two corners are their negations. For example, at 45 degrees with
                    // extents (1,1), the X offsets are 0 and about 1.414, so the half-width is
                    // about 1.414.
                    var x0Tmp = x1 - y0;
                    var x1Tmp = x1 + y0;
                    var y0Tmp = x0 + y1;
                    var y1Tmp = x0 - y1;
                    
                    // Branch-free absolute value: sign is 0 or -1, and (v - 1) ^ -1 equals -v for
                    // negative v.
                    var sign = x0Tmp >> 63;
                    x0Tmp = (x0Tmp + sign) ^ sign;
                    
                    sign = x1Tmp >> 63;
                    x1Tmp = (x1Tmp + sign) ^ sign;
                    
                    sign = y0Tmp >> 63;
                    y0Tmp = (y0Tmp + sign) ^ sign;
                    
                    sign = y1Tmp >> 63;
                    y1Tmp = (y1Tmp + sign) ^ sign;

                    // The larger absolute corner offset on each axis is the half-size of the
                    // rotated box.
                    var dx = x0Tmp > x1Tmp ? x0Tmp : x1Tmp;
                    var dy = y0Tmp > y1Tmp ? y0Tmp : y1Tmp;

                    aabb->MinX = (int)(pos.X.RawValue - dx);
                    aabb->MaxX = (int)(pos.X.RawValue + dx);
                    aabb->MinY = (int)(pos.Y.RawValue - dy);
                    aabb->MaxY = (int)(pos.Y.RawValue + dy);

                    break;
                }
                case Shape2DType.Edge:
                {
                    var x = shape->Edge.Extent.RawValue;

                    // Translate ext to world space.
                    var x1 = x * cos >> 16;
                    var y1 = x * sin >> 16;

                    var sign = x1 >> 63;
                    x1 = (x1 + sign) ^ sign;

                    sign = y1 >> 63;
                    y1 = (y1 + sign) ^ sign;

                    aabb->MinX = (int)(pos.X.RawValue - x1);
                    aabb->MaxX = (int)(pos.X.RawValue + x1);
                    aabb->MinY = (int)(pos.Y.RawValue - y1);
                    aabb->MaxY = (int)(pos.Y.RawValue + y1);

                    break;
                }
                case Shape2DType.Polygon:
                {
                    // The exact path reads vertices from polyCollider rather than from the Polygon
                    // field, so that collider must be passed in.
                    if (optimizePolyAabb)
                    {
                        // calculate the exact AABB from the rotated vertices
                        aabb->MinX = int.MaxValue;
                        aabb->MaxX = int.MinValue;
                        aabb->MinY = int.MaxValue;
                        aabb->MaxY = int.MinValue;

                        Assert.Check(polyCollider != null);
                        var v = polyCollider.VerticesBuffer;
                        for (int i = 0; i < polyCollider.Vertices.Length; i++, v++)
                        {
                            var wx = ((v->X.RawValue * cos) >> 16) - ((v->Y.RawValue * sin) >> 16);
                            var wy = ((v->X.RawValue * sin) >> 16) + ((v->Y.RawValue * cos) >> 16);

                            if (wx > aabb->MaxX) aabb->MaxX = (int) wx;
                            if (wx < aabb->MinX) aabb->MinX = (int) wx;
                            if (wy > aabb->MaxY) aabb->MaxY = (int) wy;
                            if (wy < aabb->MinY) aabb->MinY = (int) wy;
                        }

                        // The vertices were rotated about the shape's origin, so the position is
                        // added only once at the end.
                        aabb->MinX += (int)pos.X.RawValue;
                        aabb->MaxX += (int)pos.X.RawValue;
                        aabb->MinY += (int)pos.Y.RawValue;
                        aabb->MaxY += (int)pos.Y.RawValue;
                    }
                    else
                    {
                        // else we just stab it (broad radius)
                        var d = shape->BroadRadius.RawValue;
                        aabb->MinX = (int)(pos.X.RawValue - d);
                        aabb->MaxX = (int)(pos.X.RawValue + d);
                        aabb->MinY = (int)(pos.Y.RawValue - d);
                        aabb->MaxY = (int)(pos.Y.RawValue + d);
                    }

                    break;
                }
                default:
                {
                    // Circles and any other shape types use the broad-radius square.
                    var d = shape->BroadRadius.RawValue;
                    aabb->MinX = (int)(pos.X.RawValue - d);
                    aabb->MaxX = (int)(pos.X.RawValue + d);
                    aabb->MinY = (int)(pos.Y.RawValue - d);
                    aabb->MaxY = (int)(pos.Y.RawValue + d);

                    break;
                }
            }
        }

        public struct PolygonData
        {
            public FPVector2* Vertices;
            public FPVector2* Normals;
            public int VerticesCount;
            public int NormalsCount;

            /// <summary>
            /// Points into the collider's native buffers without copying. The counts come from its
            /// managed arrays, so the collider must outlive this data.
            /// </summary>
            public unsafe void Init(PolygonCollider polygonCollider)
            {
                Vertices = polygonCollider.VerticesBuffer;
                Normals = polygonCollider.NormalsBuffer;
                VerticesCount = polygonCollider.Vertices.Length;
                NormalsCount = polygonCollider.Normals.Length;
            }
        }
    }
}
