/*
 * Runs the joint part of each 3D physics step, plus a time-of-impact pass for bodies that use
 * continuous collision detection. Dynamic entries that carry joints are gathered into
 * _jointEntries. Task_BuildJointIslands turns each enabled joint into a ConstraintData in
 * _jointConstraintData and chains it into an island. The velocity init task caches anchors,
 * directions and effective masses, and the per-island compute task applies impulses. Three
 * position tasks then measure range errors, sum them per entry on one thread, and move the
 * transforms. Worker tasks share these buffers and claim work items through atomic indexers, so a
 * buffer must be filled before the tasks that read it run.
 */
namespace Quantum.Physics3D;

using Photon.Deterministic;
using Quantum.Core;
using Quantum.Task;
using Native = Photon.Deterministic.Native;

/// <summary>
/// Joints: one ConstraintData per enabled joint. Distance and hinge joints keep the anchors
/// within their distance range (a hinge keeps them together); a spring pulls them towards its
/// rest distance. Velocities are corrected in the velocity solver and positions in the
/// position solver.
/// </summary>
internal unsafe partial struct Scene3D {

  /// <summary>
  /// Collects the addresses of dynamic entries that have at least one joint. Compound children
  /// (CompoundRootIndex of zero or more) and ignored entries are skipped. The whole list is rebuilt
  /// on each call, whatever start and count say.
  /// </summary>
  private static void Task_JointsCacheEntries(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    Native.Allocator allocator = frame.Context.Allocator;
    // Both buffers are emptied even when joints are off, so later tasks see zero entries and zero
    // constraints rather than the previous step's data.
    scene->_jointEntries.Reset();
    scene->_jointConstraintData.Reset();
    if (scene->CachedSettings.UseJoints == false)
      return;

    Entry3D* entry = scene->DynamicEntries;
    for (int i = 0; i < scene->DynamicEntriesCount; ++i, ++entry) {
      if (entry->Joints == null || entry->Joints->Count == 0 || entry->CompoundRootIndex >= 0 || entry->Ignore)
        continue;
      *scene->_jointEntries.GetNextEntry<nint>(allocator) = (nint)entry;
    }
  }

  /// <summary>
  /// Creates the constraints of every enabled joint whose entry (or connected entry) is awake and
  /// links them into the island of the dynamic side.
  /// </summary>
  private static void Task_BuildJointIslands(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    Native.Allocator allocator = frame.Context.Allocator;
    nint* entries = scene->_jointEntries.GetBuffer<nint>(out int entriesCount);

    for (int i = 0; i < entriesCount; ++i) {
      Entry3D* entry = (Entry3D*)entries[i];
      Joint3D* joints = entry->Joints->GetJoints((FrameBase)frame, out int jointsCount);
      // Records where this entry's constraints begin in _jointConstraintData. They are appended
      // one after another for this entry only, so this index is the first of them.
      entry->JointSolverDataIndex = scene->_jointConstraintData.Count;
      for (int j = 0; j < jointsCount; ++j) {
        Joint3D* joint = joints + j;
        if (joint->Enabled == false || joint->Type == JointType3D.None)
          continue;
        // The code treats a null other as the world: UpdateJointFrame then reads AnchorB as a
        // world point.
        scene->TryGetDynamicEntry(joint->ConnectedEntity, out Entry3D* other);
        // A joint is kept if either side is awake, so a sleeping body joined to an awake one still
        // gets a constraint.
        if (IsAwakeDynamic(entry) == false && (other == null || IsAwakeDynamic(other) == false))
          continue;

        ConstraintData* cst = scene->_jointConstraintData.GetNextEntry<ConstraintData>(allocator);
        cst->JointCst.EntryAdrA = (long)entry;
        cst->JointCst.EntryAdrB = (long)other;
        cst->JointCst.JointAdr = (long)joint;
        cst->JointCst.AnchorA = joint->Anchor;
        cst->JointCst.AnchorB = joint->ConnectedAnchor;
        cst->HasDynamicBodyA = entry->HasDynamicBody;
        cst->HasDynamicBodyB = other != null && other->HasDynamicBody;
      }
    }

    // Linking happens once the buffer stopped growing, so the addresses stay valid.
    ConstraintData* data = scene->_jointConstraintData.GetBuffer<ConstraintData>(out int dataCount);
    for (int c = 0; c < dataCount; ++c) {
      Entry3D* a = (Entry3D*)data[c].JointCst.EntryAdrA;
      Entry3D* b = (Entry3D*)data[c].JointCst.EntryAdrB;
      // A's island is preferred, and B's is used only when A has none. A constraint with neither
      // island is skipped by the per-island velocity pass.
      Island3D* island = a->Island != null ? a->Island : (b != null ? b->Island : null);
      if (island != null) {
        island->AddJointConstraint(data + c);
      }
    }
  }

  /// <summary>
  /// Refreshes lever arms and world anchors from the current transforms. Ra is the rotated anchor
  /// minus the rotated centre of mass, which is the offset from A's centre of mass. PositionA is
  /// the anchor in world space. Without a B entry, Rb is zero and AnchorB stands as is.
  /// </summary>
  private static void UpdateJointFrame(ConstraintData* cst) {
    Entry3D* a = (Entry3D*)cst->JointCst.EntryAdrA;
    Entry3D* b = (Entry3D*)cst->JointCst.EntryAdrB;
    cst->JointCst.Ra = a->Transform3D->Rotation * cst->JointCst.AnchorA - a->RotatedCenterOfMass;
    cst->JointCst.PositionA = a->Transform3D->Position + a->Transform3D->Rotation * cst->JointCst.AnchorA;
    if (b != null) {
      cst->JointCst.Rb = b->Transform3D->Rotation * cst->JointCst.AnchorB - b->RotatedCenterOfMass;
      cst->JointCst.PositionB = b->Transform3D->Position + b->Transform3D->Rotation * cst->JointCst.AnchorB;
    } else {
      cst->JointCst.Rb = default;
      cst->JointCst.PositionB = cst->JointCst.AnchorB;
    }
  }

  /// <summary>
  /// Gives the allowed anchor distance range. A spring gets its rest distance at both ends. Every
  /// other type, hinges included, gets zero to zero, which pulls hinge anchors together in the
  /// position solver.
  /// </summary>
  private static void JointLimits(Joint3D* joint, out FP min, out FP max) {
    switch (joint->Type) {
      case JointType3D.DistanceJoint: min = joint->DistanceJoint._minDistance; max = joint->DistanceJoint._maxDistance; break;
      case JointType3D.SpringJoint:   min = joint->SpringJoint.Distance; max = joint->SpringJoint.Distance; break;
      default:                        min = FP._0; max = FP._0; break;
    }
  }

  private static void Task_JointVelocitySolverInit(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    ConstraintData* data = scene->_jointConstraintData.GetBuffer<ConstraintData>(out int dataCount);
    // Angular terms are included only when the scene enables angular velocity.
    bool useRotation = (scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) != 0;

    while (true) {
      // IncrementPost hands each worker the next unclaimed index, so constraints are shared among
      // however many workers run this task.
      int c = scene->_taskData.IndexerJointVelocitySolverInit.IncrementPost();
      if (c >= dataCount)
        break;

      ConstraintData* cst = data + c;
      UpdateJointFrame(cst);
      Entry3D* a = (Entry3D*)cst->JointCst.EntryAdrA;
      Entry3D* b = (Entry3D*)cst->JointCst.EntryAdrB;
      FPVector3 delta = cst->JointCst.PositionB - cst->JointCst.PositionA;
      FP length = delta.Magnitude;
      // Coincident anchors give no direction, so Up is used and the division never has a zero
      // divisor.
      FPVector3 direction = length.RawValue > 0 ? delta / length : FPVector3.Up;

      cst->SpringJointCst.Direction = direction;
      // k is later used as a divisor (lambda = -vn / k). A non-positive value marks the constraint
      // to be skipped by both the velocity pass and the position pass.
      long k = EffectiveMassInverseRaw(a, b, ref cst->JointCst.Ra, ref cst->JointCst.Rb, ref direction, useRotation);
      cst->SpringJointCst.ActiveMassInverse.RawValue = k;
      cst->IgnoreVelocitySolver = k <= 0;

      Joint3D* joint = (Joint3D*)cst->JointCst.JointAdr;
      if (joint->Type == JointType3D.SpringJoint && k > 0) {
        // Implicit spring: gamma softens the constraint, bias pulls towards the rest distance.
        FP dt = scene->_deltaTime;
        FP spring = joint->SpringJoint.Spring;
        FP damper = joint->SpringJoint.Damper;
        // For dt = 0.1, Spring = 10 and Damper = 1, the denominator is 0.1 * (1 + 0.1 * 10) = 0.2,
        // so Gamma = 5. A stretch of 0.5 past the rest distance then gives Bias = 0.5 * 0.1 * 10 *
        // 5 = 2.5. A zero denominator leaves Gamma at zero.
        FP denominator = dt * (damper + dt * spring);
        cst->SpringJointCst.Gamma = denominator.RawValue > 0 ? FP._1 / denominator : FP._0;
        cst->SpringJointCst.Bias = (length - joint->SpringJoint.Distance) * dt * spring * cst->SpringJointCst.Gamma;
      }
      // With rotation off, no hinge data is prepared, and SolveJointVelocity treats the hinge as a
      // fixed-distance link along the anchor direction.
      if (joint->Type == JointType3D.HingeJoint && useRotation) {
        InitHinge(scene, cst, a, b, joint);
      }
    }
  }

  /// <summary>
  /// Rotates the joint's stored local axis into world space by A's rotation.
  /// </summary>
  private static FPVector3 HingeAxisOfA(Entry3D* a, Joint3D* joint) {
    return a->Transform3D->Rotation * (FPVector3)joint->HingeJoint._jointAxisLocalRawInt;
  }

  /// <summary>
  /// Returns zero for a missing or non-dynamic side, so that side adds nothing to any effective
  /// mass.
  /// </summary>
  private static FPVector3 InertiaInverseTimes(Entry3D* entry, FPVector3 v) {
    if (entry == null || entry->HasDynamicBody == false)
      return default;
    return Multiply(entry->WorldInertiaTensorInverse, v);
  }

  /// <summary>
  /// Row-major product: M01 is row 0, column 1.
  /// </summary>
  private static FPVector3 Multiply(FPMatrix3x3 m, FPVector3 v) {
    return new FPVector3(m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z, m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z, m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);
  }

  /// <summary>
  /// Velocity change of the point at r of an entry per unit impulse along dir.
  /// </summary>
  private static FPVector3 PointResponse(Entry3D* entry, FPVector3 r, FPVector3 dir) {
    if (entry == null || entry->HasDynamicBody == false)
      return default;
    // The linear part is dir times inverse mass. The angular part, (I⁻¹ (r × dir)) × r, is the
    // point velocity caused by the induced spin.
    return dir * FP.FromRaw(entry->Body3D->_massInverseRawInt) + FPVector3.Cross(InertiaInverseTimes(entry, FPVector3.Cross(r, dir)), r);
  }

  /// <summary>
  /// A hinge keeps its anchors together on all three axes, and keeps A's axis along the connected
  /// axis: the two directions orthogonal to the connected axis must stay orthogonal to A's axis,
  /// which locks every turn but the one about it.
  /// </summary>
  private static void InitHinge(Scene3D* scene, ConstraintData* cst, Entry3D* a, Entry3D* b, Joint3D* joint) {
    ref HingeJointConstraint h = ref cst->HingeJointCst;
    // cx, cy and cz are the summed point responses of both sides to a unit impulse along each
    // world axis. They form the matrix columns. SolveHinge multiplies the resulting
    // JacobianTranslation by the relative anchor velocity to get its impulse.
    FPVector3 cx = PointResponse(a, cst->JointCst.Ra, FPVector3.Right) + PointResponse(b, cst->JointCst.Rb, FPVector3.Right);
    FPVector3 cy = PointResponse(a, cst->JointCst.Ra, FPVector3.Up) + PointResponse(b, cst->JointCst.Rb, FPVector3.Up);
    FPVector3 cz = PointResponse(a, cst->JointCst.Ra, FPVector3.Forward) + PointResponse(b, cst->JointCst.Rb, FPVector3.Forward);
    var translation = new FPMatrix3x3 {
      M00 = cx.X, M01 = cy.X, M02 = cz.X,
      M10 = cx.Y, M11 = cy.Y, M12 = cz.Y,
      M20 = cx.Z, M21 = cy.Z, M22 = cz.Z,
    };
    HingeJointConstraint.ComputeTranslationJacobianInverse(ref translation, out h.JacobianTranslation);

    FPVector3 connected = (FPVector3)joint->HingeJoint._connectedAxisRawInt;
    // Without B, the connected axis is used directly as a world axis.
    h.ConnectedAxisWorld = b != null ? b->Transform3D->Rotation * connected : connected;
    FPVector3 axis = HingeAxisOfA(a, joint);
    // b1 and b2 span the plane orthogonal to the connected axis. The rows cross(axis, b1) and
    // cross(axis, b2), dotted with the relative spin, give how fast dot(axis, b1) and dot(axis,
    // b2) change.
    FPVector3 b1 = h.GetOrthogonalAxisNormalized(h.ConnectedAxisWorld);
    FPVector3 b2 = FPVector3.Cross(h.ConnectedAxisWorld, b1);
    h.ConnectedOrthoCrossHinge1 = FPVector3.Cross(axis, b1);
    h.ConnectedOrthoCrossHinge2 = FPVector3.Cross(axis, b2);
    FPVector3 w1 = InertiaInverseTimes(a, h.ConnectedOrthoCrossHinge1) + InertiaInverseTimes(b, h.ConnectedOrthoCrossHinge1);
    FPVector3 w2 = InertiaInverseTimes(a, h.ConnectedOrthoCrossHinge2) + InertiaInverseTimes(b, h.ConnectedOrthoCrossHinge2);
    // Angular effective mass along the two rows, summed over both sides.
    var k = new FPMatrix2x2 {
      M00 = FPVector3.Dot(h.ConnectedOrthoCrossHinge1, w1), M01 = FPVector3.Dot(h.ConnectedOrthoCrossHinge1, w2),
      M10 = FPVector3.Dot(h.ConnectedOrthoCrossHinge2, w1), M11 = FPVector3.Dot(h.ConnectedOrthoCrossHinge2, w2),
    };
    HingeJointConstraint.ComputeRotationJacobianInverse(ref k, out h.JacobianRotation);

    // Motor and limits act on the turn of B relative to A about A's axis, as in the 2D hinge.
    h.HingeAxisWorld = axis;
    // Inverse of the combined inertia about the axis. It is zero when neither side can turn, which
    // makes every motor and limit impulse zero.
    FP inertia = FPVector3.Dot(axis, InertiaInverseTimes(a, axis) + InertiaInverseTimes(b, axis));
    h.ActiveInertiaInv = inertia.RawValue > 0 ? FP._1 / inertia : FP._0;
    h.SolveMotor = joint->HingeJoint._useMotor;
    h.SolveAngleLimits = joint->HingeJoint._useAngleLimits;
    // Torque times the step length caps the motor's accumulated impulse, so 10 with dt 0.1 allows
    // at most 1. The running total restarts at zero each step.
    h.MaxMotorImpulse = joint->HingeJoint.MaxMotorTorque * scene->_deltaTime;
    h.AccMotorImpulse = FP._0;
    if (h.SolveAngleLimits != 0) {
      FP angle = h.ComputeCurrentHingeRelAngle(&joint->HingeJoint, a->Transform3D->Rotation, b != null ? b->Transform3D->Rotation : FPQuaternion.Identity);
      FP bias = scene->CachedSettings.PenetrationCorrection / scene->_deltaTime;
      // Past a limit the turn may only head back, and the overshoot is fed back.
      h.LowerAngVelBounds = angle <= joint->HingeJoint.LowerLimitRad ? (joint->HingeJoint.LowerLimitRad - angle) * bias : FP.UseableMin;
      h.UpperAngVelBounds = angle >= joint->HingeJoint.UpperLimitRad ? (joint->HingeJoint.UpperLimitRad - angle) * bias : FP.UseableMax;
    }
  }

  /// <summary>
  /// Relative turn rate of B over A about the axis. A non-dynamic side counts as not spinning.
  /// </summary>
  private static FP HingeTurnRate(Entry3D* a, Entry3D* b, FPVector3 axis) {
    FPVector3 w = (b != null && b->HasDynamicBody ? b->Body3D->AngularVelocity : default) - (a->HasDynamicBody ? a->Body3D->AngularVelocity : default);
    return FPVector3.Dot(w, axis);
  }

  /// <summary>
  /// Applies equal and opposite angular impulses, so a positive lambda raises HingeTurnRate.
  /// </summary>
  private static void ApplyHingeTurn(Entry3D* a, Entry3D* b, FPVector3 axis, FP lambda) {
    if (lambda.RawValue == 0)
      return;
    if (a->HasDynamicBody) ApplyImpulse(a, default, axis * -lambda);
    if (b != null && b->HasDynamicBody) ApplyImpulse(b, default, axis * lambda);
  }

  private static void SolveHinge(Scene3D* scene, ConstraintData* cst, Entry3D* a, Entry3D* b, Joint3D* joint) {
    ref HingeJointConstraint h = ref cst->HingeJointCst;
    // Rotation is always included here, because hinges reach SolveHinge only when angular velocity
    // is on.
    FPVector3 v = (b != null ? PointVelocity(b, cst->JointCst.Rb, true) : default) - PointVelocity(a, cst->JointCst.Ra, true);
    // p cancels the relative anchor velocity on all three axes. A gets -p and B gets p, each with
    // its matching angular part.
    FPVector3 p = -Multiply(h.JacobianTranslation, v);
    if (a->HasDynamicBody) ApplyImpulse(a, -p, FPVector3.Cross(cst->JointCst.Ra, -p));
    if (b != null && b->HasDynamicBody) ApplyImpulse(b, p, FPVector3.Cross(cst->JointCst.Rb, p));

    FPVector3 axis = HingeAxisOfA(a, joint);
    FPVector3 b1 = h.GetOrthogonalAxisNormalized(h.ConnectedAxisWorld);
    FPVector3 b2 = FPVector3.Cross(h.ConnectedAxisWorld, b1);
    FPVector3 relative = (a->HasDynamicBody ? a->Body3D->AngularVelocity : default) - (b != null && b->HasDynamicBody ? b->Body3D->AngularVelocity : default);
    // The angle error is fed back like the penetration correction.
    FP bias = scene->CachedSettings.PenetrationCorrection / scene->_deltaTime;
    // The misalignment dot(axis, b) times PenetrationCorrection / dt is added to the rate. For
    // example, 0.05 with correction 0.2 and dt 0.1 adds 0.1.
    FP c1 = FPVector3.Dot(relative, h.ConnectedOrthoCrossHinge1) + FPVector3.Dot(axis, b1) * bias;
    FP c2 = FPVector3.Dot(relative, h.ConnectedOrthoCrossHinge2) + FPVector3.Dot(axis, b2) * bias;
    // JacobianRotation maps the two errors to two impulse magnitudes. The combined angular impulse
    // goes to A with a plus sign and to B with a minus sign.
    FP l1 = -(h.JacobianRotation.M00 * c1 + h.JacobianRotation.M01 * c2);
    FP l2 = -(h.JacobianRotation.M10 * c1 + h.JacobianRotation.M11 * c2);
    FPVector3 impulse = h.ConnectedOrthoCrossHinge1 * l1 + h.ConnectedOrthoCrossHinge2 * l2;
    if (a->HasDynamicBody) ApplyImpulse(a, default, impulse);
    if (b != null && b->HasDynamicBody) ApplyImpulse(b, default, -impulse);

    // Sequential impulses about the axis: the motor's accumulated impulse stays within its max
    // torque, then a limit removes the turn rate that leaves its bounds.
    if (h.SolveMotor != 0) {
      FP old = h.AccMotorImpulse;
      // The impulse needed to reach MotorSpeed is added to the running total, which is clamped to
      // ±MaxMotorImpulse. Only the change is applied, so repeated passes within a step cannot
      // exceed the cap.
      h.AccMotorImpulse = FPMath.Clamp(old + (joint->HingeJoint.MotorSpeed - HingeTurnRate(a, b, h.HingeAxisWorld)) * h.ActiveInertiaInv, -h.MaxMotorImpulse, h.MaxMotorImpulse);
      ApplyHingeTurn(a, b, h.HingeAxisWorld, h.AccMotorImpulse - old);
    }
    if (h.SolveAngleLimits != 0) {
      FP rate = HingeTurnRate(a, b, h.HingeAxisWorld);
      // Only the rate past a bound is removed. With LowerAngVelBounds 0.4 and a rate of 0.1, the
      // added impulse is 0.3 times ActiveInertiaInv.
      if (rate > h.UpperAngVelBounds) ApplyHingeTurn(a, b, h.HingeAxisWorld, (h.UpperAngVelBounds - rate) * h.ActiveInertiaInv);
      else if (rate < h.LowerAngVelBounds) ApplyHingeTurn(a, b, h.HingeAxisWorld, (h.LowerAngVelBounds - rate) * h.ActiveInertiaInv);
    }
  }

  /// <summary>
  /// One Gauss-Seidel pass over a joint constraint's velocity along the anchor direction.
  /// </summary>
  private static void SolveJointVelocity(Scene3D* scene, ConstraintData* cst) {
    if (cst->IgnoreVelocitySolver)
      return;
    bool useRotation = (scene->CachedSettings._flags & PhysicsSceneSettings.PhysicsSceneSettingsFlags.UseAngularVelocity) != 0;
    Entry3D* a = (Entry3D*)cst->JointCst.EntryAdrA;
    Entry3D* b = (Entry3D*)cst->JointCst.EntryAdrB;
    Joint3D* joint = (Joint3D*)cst->JointCst.JointAdr;
    FPVector3 n = cst->SpringJointCst.Direction;

    FPVector3 relative = (b != null ? PointVelocity(b, cst->JointCst.Rb, useRotation) : default) - PointVelocity(a, cst->JointCst.Ra, useRotation);
    FP vn = FPVector3.Dot(relative, n);
    FP k = cst->SpringJointCst.ActiveMassInverse;
    FP lambda;

    // Hinges with rotation on go to SolveHinge and skip the single-axis step below.
    if (joint->Type == JointType3D.HingeJoint && useRotation) {
      SolveHinge(scene, cst, a, b, joint);
      return;
    }

    if (joint->Type == JointType3D.SpringJoint) {
      // Example: k = 1, Gamma = 5, Bias = 2.5 and vn = 0.5 give lambda = -(0.5 + 2.5) / 6 = -0.5.
      lambda = -(vn + cst->SpringJointCst.Bias) / (k + cst->SpringJointCst.Gamma);
    } else {
      // The distance is measured along the init direction, using the anchor positions cached at
      // init.
      FP length = FPVector3.Dot(cst->JointCst.PositionB - cst->JointCst.PositionA, n);
      // Example with min 1 and max 2: at length 2.1, moving apart at vn 0.3, lambda is -0.3 / k.
      // Inside the range nothing is applied. A hinge without rotation always cancels vn.
      JointLimits(joint, out FP min, out FP max);
      // Only the part of the velocity that leaves the allowed range is removed.
      if (length >= max && vn > 0) lambda = -vn / k;
      else if (length <= min && vn < 0) lambda = -vn / k;
      else if (joint->Type == JointType3D.HingeJoint) lambda = -vn / k;
      else return;
    }

    // A takes -impulse and B takes +impulse. The angular part is null when rotation is off.
    FPVector3 impulse = n * lambda;
    if (a->HasDynamicBody) ApplyImpulse(a, -impulse, useRotation ? FPVector3.Cross(cst->JointCst.Ra, -impulse) : null);
    if (b != null && b->HasDynamicBody) ApplyImpulse(b, impulse, useRotation ? FPVector3.Cross(cst->JointCst.Rb, impulse) : null);
  }

  private static void SolveIslandJoints(Scene3D* scene, Island3D* island) {
    // Walks the island's singly linked constraint list, where address 0 ends it. Constraints run
    // one after another, each seeing the velocities left by the one before.
    for (long adr = island->JointConstraintHeadAdr; adr != 0; adr = ((ConstraintData*)adr)->NextInIslandAdr) {
      SolveJointVelocity(scene, (ConstraintData*)adr);
    }
  }

  /// <summary>
  /// The indexer is an AtomicInt passed as the argument, and each worker claims whole islands.
  /// </summary>
  private static void Task_JointVelocitySolverCompute(FrameThreadSafe frame, int start, int count, void* indexer) {
    Scene3D* scene = frame.Context.Physics3D._scene3D;
    while (true) {
      int i = ((AtomicInt*)indexer)->IncrementPost();
      if (i >= scene->_islandsCount)
        break;
      SolveIslandJoints(scene, scene->_islands + i);
    }
  }

  /// <summary>
  /// Measures how far each distance or hinge joint's anchors left their range after integration.
  /// </summary>
  private static void Task_PositionSolverCompute(FrameThreadSafe frame, int start, int count, void* indexer) {
    Scene3D* scene = frame.Context.Physics3D._scene3D;
    ConstraintData* data = scene->_jointConstraintData.GetBuffer<ConstraintData>(out int dataCount);
    while (true) {
      int c = ((AtomicInt*)indexer)->IncrementPost();
      if (c >= dataCount)
        break;

      ConstraintData* cst = data + c;
      Joint3D* joint = (Joint3D*)cst->JointCst.JointAdr;
      // Every constraint starts excluded, and only those with a non-zero range error are turned
      // back on below. The aggregate pass therefore reads only data written in this step.
      cst->IgnorePositionSolver = true;
      // Springs and constraints with no effective mass get no position correction.
      if (joint->Type == JointType3D.SpringJoint || cst->IgnoreVelocitySolver)
        continue;

      // Anchors are recomputed from the transforms as they stand after integration.
      UpdateJointFrame(cst);
      FPVector3 delta = cst->JointCst.PositionB - cst->JointCst.PositionA;
      FP length = delta.Magnitude;
      JointLimits(joint, out FP min, out FP max);
      // Positive when too long, negative when too short. With min 1 and max 2, length 2.5 gives
      // 0.5 and length 0.8 gives -0.2.
      FP error = length > max ? length - max : (length < min ? length - min : FP._0);
      // Zero length is skipped too, since the direction would then divide by zero.
      if (error == FP._0 || length.RawValue == 0)
        continue;

      cst->IgnorePositionSolver = false;
      cst->DistanceJointCst.Direction = delta / length;
      // The signed error is stored in LowerVelBounds for the aggregate pass.
      cst->DistanceJointCst.LowerVelBounds = error;
    }
  }

  /// <summary>
  /// Splits each joint's error between its sides by inverse mass into their AccumulatedCorrection.
  /// </summary>
  private static void Task_PositionSolverAggregate(FrameThreadSafe frame, int start, int count, void* indexer) {
    Scene3D* scene = frame.Context.Physics3D._scene3D;
    // Only the worker that claims index 0 runs the body and the rest return, so the per-entry sums
    // are built on one thread.
    if (((AtomicInt*)indexer)->IncrementPost() != 0)
      return;

    for (int i = 0; i < scene->_solverEntriesCount; ++i) {
      // Corrections are cleared first so each step's sums start from zero.
      scene->_solverEntries[i]->AccumulatedCorrection = default;
    }

    FP correction = scene->CachedSettings.PenetrationCorrection;
    ConstraintData* data = scene->_jointConstraintData.GetBuffer<ConstraintData>(out int dataCount);
    for (int c = 0; c < dataCount; ++c) {
      ConstraintData* cst = data + c;
      if (cst->IgnorePositionSolver)
        continue;
      Entry3D* a = (Entry3D*)cst->JointCst.EntryAdrA;
      Entry3D* b = (Entry3D*)cst->JointCst.EntryAdrB;
      FP wa = IsAwakeDynamic(a) ? FP.FromRaw(a->Body3D->_massInverseRawInt) : FP._0;
      FP wb = b != null && IsAwakeDynamic(b) ? FP.FromRaw(b->Body3D->_massInverseRawInt) : FP._0;
      FP w = wa + wb;
      if (w.RawValue <= 0)
        continue;
      // Example: with wa = wb = 1, error 0.5 and correction 0.2, push is 0.05 along the A-to-B
      // direction. A moves 0.05 toward B and B moves 0.05 toward A, closing 0.1, which is error
      // times correction. A sleeping or static side has weight zero and stays put.
      FPVector3 push = cst->DistanceJointCst.Direction * (cst->DistanceJointCst.LowerVelBounds * correction / w);
      if (wa.RawValue > 0) a->AccumulatedCorrection += push * wa;
      if (wb.RawValue > 0) b->AccumulatedCorrection -= push * wb;
    }
  }

  private static void Task_PositionSolverApply(FrameThreadSafe frame, int start, int count, void* indexer) {
    Scene3D* scene = frame.Context.Physics3D._scene3D;
    while (true) {
      // Workers claim solver entries one at a time through the shared indexer.
      int i = ((AtomicInt*)indexer)->IncrementPost();
      if (i >= scene->_solverEntriesCount)
        break;
      Entry3D* entry = scene->_solverEntries[i];
      // Entries with nothing to apply are left untouched. Applied corrections are cleared so the
      // next step starts at zero.
      if (entry->AccumulatedCorrection == default)
        continue;
      entry->Transform3D->Position += entry->AccumulatedCorrection;
      entry->AccumulatedCorrection = default;
    }
  }

  /// <summary>
  /// Bodies using continuous collision detection that would pass through a contact this step
  /// are moved to their earliest time of impact and keep only the velocity away from it.
  /// </summary>
  private static void Task_IntegrateFirstTOI(FrameThreadSafe frame, int start, int count, void* arg) {
    Scene3D* scene = (Scene3D*)arg;
    // Items are manifold addresses stored as nint.
    nint* items = scene->_ccdManifolds.GetBuffer<nint>(out int itemsCount);
    while (true) {
      int i = scene->_taskData.IndexerIntegrateFirstToi.IncrementPost();
      if (i >= itemsCount)
        break;

      CollisionManifold3D* m = (CollisionManifold3D*)items[i];
      // Only impacts strictly inside the step count, with the time given as a fraction of the step
      // between 0 and 1.
      if (m->Ignore || m->TimeOfImpact <= FP._0 || m->TimeOfImpact >= FP._1)
        continue;
      // Side A's root is used if it is a dynamic CCD body, otherwise side B's. If neither
      // qualifies, the manifold is skipped.
      Entry3D* entry = RootEntry(scene, m->GetEntryA(scene));
      if (entry->HasDynamicBody == false || entry->UsesCcd == false) {
        entry = RootEntry(scene, m->GetEntryB(scene));
        if (entry->HasDynamicBody == false || entry->UsesCcd == false)
          continue;
      }

      // A raw zero means no impact has been recorded yet. Otherwise a manifold acts only when it
      // is earlier than the stored time.
      if (entry->_firstTimeOfImpact.RawValue == 0 || m->TimeOfImpact < entry->_firstTimeOfImpact) {
        entry->_firstTimeOfImpact = m->TimeOfImpact;
        // The body is advanced by that fraction of the step: velocity 10, dt 0.02 and time 0.5
        // move it 0.1.
        entry->Transform3D->Position += entry->Body3D->Velocity * (scene->_deltaTime * m->TimeOfImpact);
        // The normal points from A to B; the part of the velocity heading into the contact is
        // dropped so the rest of the step cannot pass through it.
        FPVector3 normal = entry->Index == RootEntry(scene, m->GetEntryA(scene))->Index ? m->Normal : -m->Normal;
        FP approach = FPVector3.Dot(entry->Body3D->Velocity, normal);
        // Only an approaching component is removed. For example, velocity (3, -4, 0) against
        // normal (0, -1, 0) gives approach 4 and leaves (3, 0, 0).
        if (approach > FP._0) {
          entry->Body3D->Velocity -= normal * approach;
        }
      }
    }
  }
}
