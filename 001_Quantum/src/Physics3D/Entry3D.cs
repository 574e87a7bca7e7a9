/*
 * Each Entry3D holds one collider's per-step physics state: pointers to its components, its
 * compound root, its broadphase box and bucket range, the narrow-phase data and the solver's
 * impulse sums. The static helpers read and write that state through those pointers.
 * CalculateWorldBodySettings turns the body's local center of mass and inverse inertia into world
 * space. IntegrateVelocity advances position, rotation and both velocities by dt and uses
 * RotatedCenterOfMass, so that value needs to be current. GetSupportOffset finds the extreme point
 * of a sphere or box in a direction, optionally swept over a time step. ComputeAabb turns the
 * narrow-phase position and shape into an integer box.
 */
using System;
using System.Runtime.CompilerServices;
using Photon.Deterministic;
using Allocator = Photon.Deterministic.Native.Allocator;

namespace Quantum.Physics3D {
  /// <summary>
  /// The struct holds raw pointers to component data, not copies, so writes through Transform3D or
  /// Body3D change the component itself.
  /// </summary>
  unsafe internal struct Entry3D {
    /// <summary>
    /// This is the index accross the whole scene. It is populated only after making a "flat list" immediately before doing the sort/invokes
    /// Do not use it as an array offset!
    /// </summary>
    public Int32 Index;
    /// <summary>
    /// IsDynamic is true for any entry whose Ref is not EntityRef.None, so an entry with no entity
    /// reference counts as static.
    /// </summary>
    public EntityRef Ref;
    public Boolean Ignore;

    public PhysicsCollider3D* Collider3D;
    public Shape3D* Shape;
    public PhysicsBody3D* Body3D;
    public Transform3D* Transform3D;

    public PhysicsJoints3D* Joints;
    public Int32 JointSolverDataIndex;

    public PhysicsCallbacks3D* Callbacks;

    public Boolean HasStaticTriggerCallbacks;
    public Boolean HasDynamicTriggerCallbacks;

    public Island3D* Island;

    public Boolean ShouldIntegrateVelocity;
    public Boolean HasDynamicBody;

    public Boolean IsDynamic => Ref != EntityRef.None;

    /// <summary>
    /// Maps to an Entry3D index via GetEntry(_compoundRootIndex)
    /// </summary>
    private Int32 _compoundRootIndexPlusOne;
    /// <summary>
    /// Replaces "requiresCustomShape". If CompoundRootIndex is set, this will have a value. If not, this won't.
    /// </summary>
    private Entry3D* _compoundRoot;
    // CPU-side code can ask for these to figure out owner, figure out bucketstart/end from owner
    public Int32 CompoundRootIndex {
      // The index is stored plus one so that a zeroed entry reads as -1, meaning no compound root;
      // setting 5 stores 6.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _compoundRootIndexPlusOne - 1;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _compoundRootIndexPlusOne = value + 1;
    }
    /// <summary>
    /// Maps to an Entry3D pointer via _scene->GetEntry(_compoundRootIndex)
    /// </summary>
    public Entry3D* CompoundRoot {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        // The XOR passes only when the pointer is null exactly when the index is negative, so
        // reading a child's root before Init has resolved it fails the check.
        Assert.Check(_compoundRoot == null ^ CompoundRootIndex >= 0, "Root: {0}, Root Index: {1}",
                     _compoundRoot == null ? -1 : _compoundRoot->Index, CompoundRootIndex);

        return _compoundRoot;
      }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set {
        // The index must be set before the pointer is assigned, because this check compares the
        // new pointer against the current index.
        Assert.Check(value == null ^ CompoundRootIndex >= 0, "Root: {0}, Root Index: {1}",
                     value == null ? -1 : value->Index, CompoundRootIndex);
        _compoundRoot = value;
      }
    }
    /// <summary>
    /// A compound child reports its root's CCD flag, not its own, and reads it through the root
    /// pointer, so Init must have run.
    /// </summary>
    public Boolean UsesCcd {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => CompoundRootIndex < 0 ? _useCCD : CompoundRoot->_useCCD;
    }
    public Boolean _useCCD;
    public FP _firstTimeOfImpact;

    /// <summary>
    /// Integer bounds on the raw fixed-point coordinates, filled by ComputeAabb from
    /// Narrow.Position and the shape.
    /// </summary>
    public IntAABB AABB;

    /// <summary>
    /// Inclusive
    /// </summary>
    public Int32 BucketStart;
    /// <summary>
    /// Exclusive
    /// </summary>
    public Int32 BucketEnd;
    /// <summary>
    /// Invariant: bucketIncrement equals either 1 or 0
    /// </summary>
    public Int32 BucketIncrement;

    /// <summary>
    /// Index of static collider to collide with
    /// </summary>
    public Int32 StaticColliderIndex;

    public Boolean UseSmoothSphereMeshCollision;

    public NarrowData3D Narrow;

    public FPVector3 RotatedCenterOfMass;
    public FPMatrix3x3 WorldInertiaTensorInverse;

    public FPVector3 AccumulatedCorrection;

    internal Int64 SolverImpulsesAdr;

    /// <summary>
    /// Sum of the impulses linked from SolverImpulsesAdr, gathered by the velocity solver before
    /// it is applied to the body.
    /// </summary>
    public FPVector3 SolverLinearImpulse;
    public FPVector3 SolverAngularImpulse;

    /// <summary>
    /// Resolves the root pointer from the stored index. Entries without a root keep a null pointer,
    /// which is what the CompoundRoot check expects.
    /// </summary>
    public void Init(Scene3D* scene) {
      if (CompoundRootIndex >= 0) {
        CompoundRoot = scene->GetEntryUnchecked(CompoundRootIndex);
      }
    }

    /// <summary>
    /// Writes the offset from the entry's position to its support point along worldDir. With a
    /// deltaTime it also adds the motion over that step, and dtShift divides the step by 2^dtShift.
    /// Only spheres and boxes are handled.
    /// </summary>
    public static void GetSupportOffset(Entry3D* entry, FPVector3 worldDir, out FPVector3 supportOffset, FP? deltaTime = default,
                                        Int32 dtShift = 0) {
      var shape = entry->Shape;

      switch (shape->_type) {
        case Shape3DType.Sphere: {
          var localCenter = entry->RotatedCenterOfMass;

          // A sphere gets no shape offset here. Only a dynamic body with an off-center mass moves
          // its origin when it rotates, so every other case returns zero before the linear motion
          // is added.
          if (deltaTime.HasValue && entry->HasDynamicBody && localCenter != default) {
            var angVel = entry->Body3D->AngularVelocity;
            // Because + binds tighter than >>, this shifts by 16 + dtShift. With angular velocity
            // 2.0 (raw 131072), dt raw 1092 and dtShift 1, the result is 131072 * 1092 >> 17 =
            // 1092, about 1/60 rad.
            angVel.X.RawValue = angVel.X.RawValue * deltaTime.Value.RawValue >> 16 + dtShift;
            angVel.Y.RawValue = angVel.Y.RawValue * deltaTime.Value.RawValue >> 16 + dtShift;
            angVel.Z.RawValue = angVel.Z.RawValue * deltaTime.Value.RawValue >> 16 + dtShift;

            // Y drives yaw, X pitch and Z roll, the same mapping IntegrateVelocity uses.
            var q = FPQuaternion.CreateFromYawPitchRoll(angVel.Y, angVel.X, angVel.Z);
            supportOffset = q * localCenter;
            // Rotating about the center of mass moves the origin by the rotated center of mass
            // subtracted from the center itself; the subtraction here is center minus rotated
            // center.
            supportOffset.X.RawValue = localCenter.X.RawValue - supportOffset.X.RawValue;
            supportOffset.Y.RawValue = localCenter.Y.RawValue - supportOffset.Y.RawValue;
            supportOffset.Z.RawValue = localCenter.Z.RawValue - supportOffset.Z.RawValue;
          }
          else {
            supportOffset = default;
          }
        } break;

        case Shape3DType.Box: {
          var half = shape->Box._extents;

          var up = entry->Narrow.RotatedUp;
          var look = entry->Narrow.RotatedForward;
          var right = entry->Narrow.RotatedRight;

          var worldOffset = default(FPVector3);
          var worldRot = default(FPQuaternion);
          // The rotation path runs only when there is a non-zero dt, a dynamic body and some
          // angular velocity. Otherwise the plain box support is used.
          var usedDT = deltaTime.HasValue && deltaTime.Value.RawValue != 0 && entry->HasDynamicBody && entry->Body3D->AngularVelocity != default;

          if (usedDT) {
            var angVel = entry->Body3D->AngularVelocity;
            var dt = deltaTime.Value.RawValue;
            angVel.X.RawValue = angVel.X.RawValue * dt >> 16 + dtShift;
            angVel.Y.RawValue = angVel.Y.RawValue * dt >> 16 + dtShift;
            angVel.Z.RawValue = angVel.Z.RawValue * dt >> 16 + dtShift;

            worldRot = FPQuaternion.CreateFromYawPitchRoll(angVel.Y, angVel.X, angVel.Z);
            // The support of a rotated box in direction d equals the rotation applied to the
            // unrotated box's support in the inverse-rotated d. So the direction is turned back
            // here and the result is rotated forward at the end.
            worldDir = FPQuaternion.Inverse(worldRot) * worldDir;
            var worldCenter = entry->RotatedCenterOfMass;
            // The pivot is the rotated center of mass plus the gap between the transform position
            // and the narrow-phase position, so the rotation is taken about that point relative to
            // Narrow.Position.
            worldCenter.X.RawValue += entry->Transform3D->Position.X.RawValue - entry->Narrow.Position.X.RawValue;
            worldCenter.Y.RawValue += entry->Transform3D->Position.Y.RawValue - entry->Narrow.Position.Y.RawValue;
            worldCenter.Z.RawValue += entry->Transform3D->Position.Z.RawValue - entry->Narrow.Position.Z.RawValue;
            
            // A zero pivot means the rotation does not move the origin, so worldOffset stays zero.
            if (worldCenter != default) {
              worldOffset = worldRot * worldCenter;
              worldOffset.X.RawValue = worldCenter.X.RawValue - worldOffset.X.RawValue;
              worldOffset.Y.RawValue = worldCenter.Y.RawValue - worldOffset.Y.RawValue;
              worldOffset.Z.RawValue = worldCenter.Z.RawValue - worldOffset.Z.RawValue;
            }
          }

          // Dot products of the direction with the box axes give the direction in the box's local
          // frame: X along right, Y along up, Z along look.
          supportOffset.X.RawValue = (right.X.RawValue * worldDir.X.RawValue >> 16) + (right.Y.RawValue * worldDir.Y.RawValue >> 16) +
                                     (right.Z.RawValue * worldDir.Z.RawValue >> 16);
          supportOffset.Y.RawValue = (up.X.RawValue * worldDir.X.RawValue >> 16) + (up.Y.RawValue * worldDir.Y.RawValue >> 16) +
                                     (up.Z.RawValue * worldDir.Z.RawValue >> 16);
          supportOffset.Z.RawValue = (look.X.RawValue * worldDir.X.RawValue >> 16) + (look.Y.RawValue * worldDir.Y.RawValue >> 16) +
                                     (look.Z.RawValue * worldDir.Z.RawValue >> 16);

          // faster than call FPMathUtils.Sign
          var localDirSign = new FPVector3 {
            X = {RawValue = supportOffset.X.RawValue >= 0 ? half.X.RawValue : -half.X.RawValue},
            Y = {RawValue = supportOffset.Y.RawValue >= 0 ? half.Y.RawValue : -half.Y.RawValue},
            Z = {RawValue = supportOffset.Z.RawValue >= 0 ? half.Z.RawValue : -half.Z.RawValue},
          };

          // Maps the local corner back to world space as right*x + up*y + look*z.
          supportOffset.X.RawValue = (right.X.RawValue * localDirSign.X.RawValue >> 16) + (up.X.RawValue * localDirSign.Y.RawValue >> 16) +
                                     (look.X.RawValue * localDirSign.Z.RawValue >> 16);
          supportOffset.Y.RawValue = (right.Y.RawValue * localDirSign.X.RawValue >> 16) + (up.Y.RawValue * localDirSign.Y.RawValue >> 16) +
                                     (look.Y.RawValue * localDirSign.Z.RawValue >> 16);
          supportOffset.Z.RawValue = (right.Z.RawValue * localDirSign.X.RawValue >> 16) + (up.Z.RawValue * localDirSign.Y.RawValue >> 16) +
                                     (look.Z.RawValue * localDirSign.Z.RawValue >> 16);
          
          // For the swept case the corner is rotated by the step's rotation, then the pivot shift
          // is added.
          if (usedDT) {
            supportOffset = worldRot * supportOffset;
            supportOffset.X.RawValue += worldOffset.X.RawValue;
            supportOffset.Y.RawValue += worldOffset.Y.RawValue;
            supportOffset.Z.RawValue += worldOffset.Z.RawValue;
          }
        } break;

        // Any shape type other than sphere or box throws.
        default: throw new ArgumentOutOfRangeException();
      }

      // Adds the linear displacement over the step for dynamic bodies. Velocity 3.0 (raw 196608)
      // with dt raw 1092 and dtShift 0 adds 3276 raw, about 0.05.
      if (deltaTime.HasValue && entry->HasDynamicBody) {
        var dt = deltaTime.Value.RawValue;
        var linVel = entry->Body3D->Velocity;
        
        supportOffset.X.RawValue += linVel.X.RawValue * dt >> 16 + dtShift;
        supportOffset.Y.RawValue += linVel.Y.RawValue * dt >> 16 + dtShift;
        supportOffset.Z.RawValue += linVel.Z.RawValue * dt >> 16 + dtShift;
      }
    }

    /// <summary>
    /// Needs a non-kinematic body. It uses the given rotation or, without one, the axes already
    /// rotated in Narrow, and writes RotatedCenterOfMass and WorldInertiaTensorInverse.
    /// </summary>
    public static void CalculateWorldBodySettings(Entry3D* entry, FPQuaternion? rotation) {
      Assert.Check(entry->Body3D != null && (entry->Body3D->Config & PhysicsBody3D.ConfigFlags.IsKinematic) == 0);

      FPVector3 right, up, look;

      if (rotation.HasValue) {
        var rot = rotation.Value;
        // This is the usual quaternion-to-matrix expansion with doubled components; right, up and
        // look are the matrix columns. The identity quaternion (W = 1) gives the unit axes.
        var rawX2 = rot.X.RawValue << 1;
        var rawY2 = rot.Y.RawValue << 1;
        var rawZ2 = rot.Z.RawValue << 1;

        right.X.RawValue = ( FP.RAW_ONE - (rot.Y.RawValue * rawY2 >> 16) - (rot.Z.RawValue * rawZ2 >> 16));
        right.Y.RawValue = (          (rot.X.RawValue * rawY2 >> 16) + (rot.W.RawValue * rawZ2 >> 16));
        right.Z.RawValue = (          (rot.X.RawValue * rawZ2 >> 16) - (rot.W.RawValue * rawY2 >> 16));

        up.X.RawValue    = (          (rot.X.RawValue * rawY2 >> 16) - (rot.W.RawValue * rawZ2 >> 16));
        up.Y.RawValue    = ( FP.RAW_ONE - (rot.X.RawValue * rawX2 >> 16) - (rot.Z.RawValue * rawZ2 >> 16));
        up.Z.RawValue    = (          (rot.Y.RawValue * rawZ2 >> 16) + (rot.W.RawValue * rawX2 >> 16));

        look.X.RawValue  = (          (rot.X.RawValue * rawZ2 >> 16) + (rot.W.RawValue * rawY2 >> 16));
        look.Y.RawValue  = (          (rot.Y.RawValue * rawZ2 >> 16) - (rot.W.RawValue * rawX2 >> 16));
        look.Z.RawValue  = ( FP.RAW_ONE - (rot.X.RawValue * rawX2 >> 16) - (rot.Y.RawValue * rawY2 >> 16));
      }
      else {
        right = entry->Narrow.RotatedRight;
        up    = entry->Narrow.RotatedUp;
        look  = entry->Narrow.RotatedForward;
      }

      var centerOfMass = entry->Body3D->_centerOfMass;

      // When all three raw components are zero, the OR is zero and the rotation is skipped.
      if ((centerOfMass.RawIntX | centerOfMass.RawIntY | centerOfMass.RawIntZ) == 0) {
        entry->RotatedCenterOfMass = default;
      }
      else {
        // The components are widened to long so the products with raw axis values stay 64-bit
        // before the shift.
        var cmx = (long)centerOfMass.RawIntX;
        var cmy = (long)centerOfMass.RawIntY;
        var cmz = (long)centerOfMass.RawIntZ;
        
        FPVector3 rcm;

        // Rotated center = right*cx + up*cy + look*cz, the rotation matrix applied to the body's
        // local center of mass.
        rcm.X.RawValue = (right.X.RawValue * cmx >> 16) +
                         (up.X.RawValue    * cmy >> 16) +
                         (look.X.RawValue  * cmz >> 16);
        rcm.Y.RawValue = (right.Y.RawValue * cmx >> 16) +
                         (up.Y.RawValue    * cmy >> 16) +
                         (look.Y.RawValue  * cmz >> 16);
        rcm.Z.RawValue = (right.Z.RawValue * cmx >> 16) +
                         (up.Z.RawValue    * cmy >> 16) +
                         (look.Z.RawValue  * cmz >> 16);

        entry->RotatedCenterOfMass = rcm;
      }

      // ex: WorldInverseInertialTensor = MATRIX(right, up, forward) * BodyInverseInertialTensor * transpose(MATRIX(right, up, forward))

      var invInx = entry->Body3D->_inertiaTensorInverse.RawIntX;
      // Only three components of the inverse inertia are read, so the body-space tensor is treated
      // as diagonal.
      var invIny = entry->Body3D->_inertiaTensorInverse.RawIntY;
      var invInz = entry->Body3D->_inertiaTensorInverse.RawIntZ;
      
      // MATRIX(right, up, forward) * BodyInverseInertialTensor
      FPVector3 r0, r1, r2;

      // Each axis is scaled by its inverse inertia component, giving the rows of diag(invI) times
      // the transposed rotation.
      r0.X.RawValue = invInx * right.X.RawValue >> 16;
      r0.Y.RawValue = invInx * right.Y.RawValue >> 16;
      r0.Z.RawValue = invInx * right.Z.RawValue >> 16;

      r1.X.RawValue = invIny * up.X.RawValue >> 16;
      r1.Y.RawValue = invIny * up.Y.RawValue >> 16;
      r1.Z.RawValue = invIny * up.Z.RawValue >> 16;

      r2.X.RawValue = invInz * look.X.RawValue >> 16;
      r2.Y.RawValue = invInz * look.Y.RawValue >> 16;
      r2.Z.RawValue = invInz * look.Z.RawValue >> 16;

      // Each element is the sum over the three axes of axis[i] * invI * axis[j], which is R *
      // diag(invI) * R^T. The result is symmetric, and under the identity rotation it is the
      // diagonal itself.
      entry->WorldInertiaTensorInverse.M00.RawValue = (right.X.RawValue * r0.X.RawValue >> 16) +
                                                      (up.X.RawValue    * r1.X.RawValue >> 16) +
                                                      (look.X.RawValue  * r2.X.RawValue >> 16);
      entry->WorldInertiaTensorInverse.M01.RawValue = (right.X.RawValue * r0.Y.RawValue >> 16) +
                                                      (up.X.RawValue    * r1.Y.RawValue >> 16) +
                                                      (look.X.RawValue  * r2.Y.RawValue >> 16);
      entry->WorldInertiaTensorInverse.M02.RawValue = (right.X.RawValue * r0.Z.RawValue >> 16) +
                                                      (up.X.RawValue    * r1.Z.RawValue >> 16) +
                                                      (look.X.RawValue  * r2.Z.RawValue >> 16);
      entry->WorldInertiaTensorInverse.M10.RawValue = (right.Y.RawValue * r0.X.RawValue >> 16) +
                                                      (up.Y.RawValue    * r1.X.RawValue >> 16) +
                                                      (look.Y.RawValue  * r2.X.RawValue >> 16);
      entry->WorldInertiaTensorInverse.M11.RawValue = (right.Y.RawValue * r0.Y.RawValue >> 16) +
                                                      (up.Y.RawValue    * r1.Y.RawValue >> 16) +
                                                      (look.Y.RawValue  * r2.Y.RawValue >> 16);
      entry->WorldInertiaTensorInverse.M12.RawValue = (right.Y.RawValue * r0.Z.RawValue >> 16) +
                                                      (up.Y.RawValue    * r1.Z.RawValue >> 16) +
                                                      (look.Y.RawValue  * r2.Z.RawValue >> 16);
      entry->WorldInertiaTensorInverse.M20.RawValue = (right.Z.RawValue * r0.X.RawValue >> 16) +
                                                      (up.Z.RawValue    * r1.X.RawValue >> 16) +
                                                      (look.Z.RawValue  * r2.X.RawValue >> 16);
      entry->WorldInertiaTensorInverse.M21.RawValue = (right.Z.RawValue * r0.Y.RawValue >> 16) +
                                                      (up.Z.RawValue    * r1.Y.RawValue >> 16) +
                                                      (look.Z.RawValue  * r2.Y.RawValue >> 16);
      entry->WorldInertiaTensorInverse.M22.RawValue = (right.Z.RawValue * r0.Z.RawValue >> 16) +
                                                      (up.Z.RawValue    * r1.Z.RawValue >> 16) +
                                                      (look.Z.RawValue  * r2.Z.RawValue >> 16);
    }

    /// <summary>
    /// Used by broadphase and narrowphase
    /// Necessary for bodies, but Scene->Update will calculate integration for non-bodies for future multithreaded raytracing/sphere intersection queries
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void IntegrateVelocity(FP dt, PhysicsSceneSettings* settings, Boolean applyMinVelThreshold = true, Boolean integrateAngVel = true) {
      // Only entries with a dynamic body may be integrated, since Body3D is read without a null
      // check.
      Assert.Check(HasDynamicBody);

      if (applyMinVelThreshold) {
        // Velocity components near zero are cleared before the position step, so they add no slow
        // drift.
        ApplyMinVelocityIntegration(settings);
      }

      // Explicit Euler: the position moves by the velocity before drag is applied to that
      // velocity.
      Transform3D->Position.X.RawValue += Body3D->Velocity.X.RawValue * dt.RawValue >> 16;
      Transform3D->Position.Y.RawValue += Body3D->Velocity.Y.RawValue * dt.RawValue >> 16;
      Transform3D->Position.Z.RawValue += Body3D->Velocity.Z.RawValue * dt.RawValue >> 16;

      // Linear drag factor is 1 - dt*drag. Example: dt raw 1092 (about 1/60) and drag 1.0 give linearDrag =
      // 64444, about 0.983.
      var linearDrag = FP.RAW_ONE - (dt.RawValue * Body3D->Drag.RawValue >> 16);
      // The same drag factor scales all three linear components.
      Body3D->Velocity.X.RawValue = Body3D->Velocity.X.RawValue * linearDrag >> 16;
      Body3D->Velocity.Y.RawValue = Body3D->Velocity.Y.RawValue * linearDrag >> 16;
      Body3D->Velocity.Z.RawValue = Body3D->Velocity.Z.RawValue * linearDrag >> 16;

      if (integrateAngVel) {
        // quanternion from axis-angle math simplified for faster computation
        FP halfYaw, halfPitch, halfRoll;

        // When no freeze bit is set, all three axes turn. Otherwise a frozen axis contributes no
        // rotation this step.
        if ((Body3D->RotationFreeze & RotationFreezeFlags.FreezeAll) == 0) {
          halfPitch.RawValue = Body3D->AngularVelocity.X.RawValue * dt.RawValue >> 16;
          halfYaw.RawValue   = Body3D->AngularVelocity.Y.RawValue * dt.RawValue >> 16;
          halfRoll.RawValue  = Body3D->AngularVelocity.Z.RawValue * dt.RawValue >> 16;
        }
        else {
          halfPitch.RawValue = (Body3D->RotationFreeze & RotationFreezeFlags.FreezeX) == 0 ? Body3D->AngularVelocity.X.RawValue * dt.RawValue >> 16 : 0;
          halfYaw.RawValue   = (Body3D->RotationFreeze & RotationFreezeFlags.FreezeY) == 0 ? Body3D->AngularVelocity.Y.RawValue * dt.RawValue >> 16 : 0;
          halfRoll.RawValue  = (Body3D->RotationFreeze & RotationFreezeFlags.FreezeZ) == 0 ? Body3D->AngularVelocity.Z.RawValue * dt.RawValue >> 16 : 0;
        }

        // The per-step rotation built from the three angle increments, with Y as yaw, X as pitch
        // and Z as roll.
        var angularRotationOffsetQuaternion = FPQuaternion.CreateFromYawPitchRoll(halfYaw, halfPitch, halfRoll);

        // shifted position from rotation about center of mass
        var centerOfMass = Body3D->_centerOfMass;

        // With an off-center mass the body turns about its center of mass rather than its origin,
        // so the origin is shifted by the rotated center minus its turned copy.
        if ((centerOfMass.RawIntX | centerOfMass.RawIntY | centerOfMass.RawIntZ) != 0) {
          var worldCenterOfMass = angularRotationOffsetQuaternion * RotatedCenterOfMass;

          Transform3D->Position.X.RawValue += RotatedCenterOfMass.X.RawValue - worldCenterOfMass.X.RawValue;
          Transform3D->Position.Y.RawValue += RotatedCenterOfMass.Y.RawValue - worldCenterOfMass.Y.RawValue;
          Transform3D->Position.Z.RawValue += RotatedCenterOfMass.Z.RawValue - worldCenterOfMass.Z.RawValue;
        }

        // The increment is multiplied on the left, so it applies in world space. Normalizing keeps
        // fixed-point rounding from drifting the quaternion away from unit length.
        Transform3D->Rotation = FPQuaternion.Product(angularRotationOffsetQuaternion, Transform3D->Rotation);

        Transform3D->Rotation = Transform3D->Rotation.Normalized;

        // Angular drag has the same 1 - dt*drag form as linear drag.
        var angularDrag = FP.RAW_ONE - (dt.RawValue * Body3D->AngularDrag.RawValue >> 16);

        if ((Body3D->RotationFreeze & RotationFreezeFlags.FreezeAll) == 0) {
          Body3D->AngularVelocity.X.RawValue = Body3D->AngularVelocity.X.RawValue * angularDrag >> 16;
          Body3D->AngularVelocity.Y.RawValue = Body3D->AngularVelocity.Y.RawValue * angularDrag >> 16;
          Body3D->AngularVelocity.Z.RawValue = Body3D->AngularVelocity.Z.RawValue * angularDrag >> 16;
        } else {
          // A frozen axis keeps its angular velocity unchanged; it is neither integrated nor
          // damped.
          if ((Body3D->RotationFreeze & RotationFreezeFlags.FreezeX) == 0) Body3D->AngularVelocity.X.RawValue = Body3D->AngularVelocity.X.RawValue * angularDrag >> 16;
          if ((Body3D->RotationFreeze & RotationFreezeFlags.FreezeY) == 0) Body3D->AngularVelocity.Y.RawValue = Body3D->AngularVelocity.Y.RawValue * angularDrag >> 16;
          if ((Body3D->RotationFreeze & RotationFreezeFlags.FreezeZ) == 0) Body3D->AngularVelocity.Z.RawValue = Body3D->AngularVelocity.Z.RawValue * angularDrag >> 16;
        }
      }
    }

    /// <summary>
    /// Magic math optimization at play: assuming we know velocity and dt hasn't changed, we can save CPU by assuming
    /// lastWorldPosition will be equal to velocity*dt.
    ///
    /// Trick copied from Havok
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ApplyMinVelocityIntegration(PhysicsSceneSettings* settings) {
      // Clears each velocity component strictly inside (-min, min). With a minimum of raw 100, a
      // component of 99 becomes 0 and one of 100 is kept. Each axis is tested on its own.
      Assert.Check(HasDynamicBody);
      var minLinearVel = settings->MinLinearIntegration.RawValue;
      var minAngularVel = settings->MinAngularIntegration.RawValue;

      // Copies are read so every test sees the values from before any clearing.
      var linVel = Body3D->Velocity;
      var angVel = Body3D->AngularVelocity;

      if (linVel.X.RawValue < minLinearVel && linVel.X.RawValue > -minLinearVel) {
        Body3D->Velocity.X.RawValue = 0;
      }

      if (linVel.Y.RawValue < minLinearVel && linVel.Y.RawValue > -minLinearVel) {
        Body3D->Velocity.Y.RawValue = 0;
      }

      if (linVel.Z.RawValue < minLinearVel && linVel.Z.RawValue > -minLinearVel) {
        Body3D->Velocity.Z.RawValue = 0;
      }


      if (angVel.X.RawValue < minAngularVel && angVel.X.RawValue > -minAngularVel) {
        Body3D->AngularVelocity.X.RawValue = 0;
      }

      if (angVel.Y.RawValue < minAngularVel && angVel.Y.RawValue > -minAngularVel) {
        Body3D->AngularVelocity.Y.RawValue = 0;
      }

      if (angVel.Z.RawValue < minAngularVel && angVel.Z.RawValue > -minAngularVel) {
        Body3D->AngularVelocity.Z.RawValue = 0;
      }
    }

    /// <summary>
    /// Fills entry-&gt;AABB from the narrow-phase position, so Narrow must be up to date first.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ComputeAabb(Entry3D* entry) {
      ComputeEntryAabb(entry->Shape, &entry->Narrow, &entry->AABB);
    }

    /// <summary>
    /// Every shape except a box gets a cube of half-size BroadRadius around the position. Raw
    /// values are cast to Int32 for the integer box.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ComputeEntryAabb(Shape3D* shape, NarrowData3D* narrow, IntAABB* aabb) {
      var position = narrow->Position;

      switch (shape->_type) {
        default: {
          var broadRadius = shape->BroadRadius.RawValue;
          
          aabb->MinX = (Int32)(position.X.RawValue - broadRadius);
          aabb->MaxX = (Int32)(position.X.RawValue + broadRadius);
          aabb->MinY = (Int32)(position.Y.RawValue - broadRadius);
          aabb->MaxY = (Int32)(position.Y.RawValue + broadRadius);
          aabb->MinZ = (Int32)(position.Z.RawValue - broadRadius);
          aabb->MaxZ = (Int32)(position.Z.RawValue + broadRadius);
        } break;
        
        case Shape3DType.Box: {         
          // Start points of the first four rotated box edges. The per-axis half-width is the
          // largest absolute coordinate among them, and the box spans position plus or minus that
          // width.
          var hx = narrow->BoxEdgesRotated.e_00.start;
          var hy = narrow->BoxEdgesRotated.e_01.start;
          var hz = narrow->BoxEdgesRotated.e_02.start;
          var hw = narrow->BoxEdgesRotated.e_03.start;

          // Branchless absolute value: the mask is 0 for non-negative values and -1 for negative
          // ones. For -5, (-5 + -1) ^ -1 = 5.
          var mask = hx.X.RawValue >> 63;
          hx.X.RawValue = (hx.X.RawValue + mask) ^ mask;

          mask = hx.Y.RawValue >> 63;
          hx.Y.RawValue = (hx.Y.RawValue + mask) ^ mask;

          mask = hx.Z.RawValue >> 63;
          hx.Z.RawValue = (hx.Z.RawValue + mask) ^ mask;

          mask = hy.X.RawValue >> 63;
          hy.X.RawValue = (hy.X.RawValue + mask) ^ mask;
          mask = hy.Y.RawValue >> 63;

          hy.Y.RawValue = (hy.Y.RawValue + mask) ^ mask;
          mask = hy.Z.RawValue >> 63;
          hy.Z.RawValue = (hy.Z.RawValue + mask) ^ mask;

          mask = hz.X.RawValue >> 63;
          hz.X.RawValue = (hz.X.RawValue + mask) ^ mask;

          mask = hz.Y.RawValue >> 63;
          hz.Y.RawValue = (hz.Y.RawValue + mask) ^ mask;

          mask = hz.Z.RawValue >> 63;
          hz.Z.RawValue = (hz.Z.RawValue + mask) ^ mask;

          mask = hw.X.RawValue >> 63;
          hw.X.RawValue = (hw.X.RawValue + mask) ^ mask;

          mask = hw.Y.RawValue >> 63;
          hw.Y.RawValue = (hw.Y.RawValue + mask) ^ mask;

          mask = hw.Z.RawValue >> 63;
          hw.Z.RawValue = (hw.Z.RawValue + mask) ^ mask;

          // The per-axis maximum of the four absolute coordinates becomes the half-width on that
          // axis.
          var wx = hx.X.RawValue > hy.X.RawValue ? hx.X.RawValue : hy.X.RawValue;
          if (hz.X.RawValue > wx) wx = hz.X.RawValue;
          if (hw.X.RawValue > wx) wx = hw.X.RawValue;

          var wy = hx.Y.RawValue > hy.Y.RawValue ? hx.Y.RawValue : hy.Y.RawValue;
          if (hz.Y.RawValue > wy) wy = hz.Y.RawValue;
          if (hw.Y.RawValue > wy) wy = hw.Y.RawValue;

          var wz = hx.Z.RawValue > hy.Z.RawValue ? hx.Z.RawValue : hy.Z.RawValue;
          if (hz.Z.RawValue > wz) wz = hz.Z.RawValue;
          if (hw.Z.RawValue > wz) wz = hw.Z.RawValue;

          // Bounds are position minus and plus the half-widths, cast to Int32.
          aabb->MinX = (Int32)(position.X.RawValue - wx);
          aabb->MinY = (Int32)(position.Y.RawValue - wy);
          aabb->MinZ = (Int32)(position.Z.RawValue - wz);
          aabb->MaxX = (Int32)(position.X.RawValue + wx);
          aabb->MaxY = (Int32)(position.Y.RawValue + wy);
          aabb->MaxZ = (Int32)(position.Z.RawValue + wz);
        } break;
      }
    }
  }
}
