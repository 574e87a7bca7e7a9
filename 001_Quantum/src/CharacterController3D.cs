/*
 * Moves a kinematic character through the 3D physics world, one call per tick. Move calls
 * ComputeRawMovement, which gathers overlaps around the character from a pending broadphase query
 * or, failing that, from an immediate sphere overlap. It sorts those hits into ground, slope and
 * blocking contacts and builds a movement pack that holds a depenetration correction.
 * ComputeRawSteer then updates Velocity from the pack's movement type and the config. Move adds
 * Velocity times delta time, plus the correction, to the transform. Jump sets the vertical
 * velocity and the Jumped flag; the next steer reads and then clears that flag, so Jump must run
 * before Move in the same tick.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Physics3D;

  /// <summary>
  /// Helper class for the KCC.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CharacterController3D : IComponent {

    /// <summary>
    /// Byte size of the explicit layout: flags and padding use bytes 0–7, the config reference
    /// 8–15, MaxSpeed 16–23, and the three FP components of Velocity 24–47.
    /// </summary>
    public const Int32 SIZE = 3 * 16; // 48

    [FieldOffset(0)]
    private byte _grounded;

    [FieldOffset(1)]
    private byte _jumped;

    [FieldOffset(2)]
    private short _padding;

    [FieldOffset(4)]
    private Int32 _broadphaseQueryIndexPlusOne;

    [FieldOffset(8)]
    private AssetRefCharacterController3DConfig _config;

    [FieldOffset(16)]
    public FP MaxSpeed;

    [FieldOffset(24)]
    public FPVector3 Velocity;

    /// <summary>
    /// Computes the character controller movement.
    /// </summary>
    public static CharacterController3DMovement ComputeRawMovement(FrameThreadSafe frame,
                                                                   EntityRef entity,
                                                                   Transform3D* transform,
                                                                   CharacterController3D* kcc,
                                                                   FPVector3 direction,
                                                                   IKCCCallbacks3D callback = default,
                                                                   Int32? layerMask = default,
                                                                   Boolean? useManifoldNormal = default) {
      // The config comes from the asset reference stored on the component, so SetConfig (through
      // Init) must have run before any movement.
      var config = frame.FindAsset<CharacterController3DConfig>(kcc->Config.Id);

      // The pack starts as free fall along the normalized input direction; contacts below may
      // switch it to Horizontal, None or SlopeFall.
      var movementPack = new CharacterController3DMovement { Type = CharacterMovementType.FreeFall, Tangent = direction.Normalized };

      // The overlap query and all depenetration math use the character center shifted by the
      // config Offset, not the raw transform position.
      var position = transform->Position;
      position.X += config.Offset.X;
      position.Y += config.Offset.Y;
      position.Z += config.Offset.Z;

      var useManifoldNormalCached = useManifoldNormal ?? config.UseManifoldNormal;

      // Cache the inverse of the frames gravity
      var inverseGravity = new FPVector3 {
        X = -config.GravityNormalized.X,
        Y = -config.GravityNormalized.Y,
        Z = -config.GravityNormalized.Z
      };

      // Compute the raw movement.
      HitCollection3D hits;

      // A non-negative index means a broadphase query was scheduled earlier, and its hits are
      // reused if the physics engine still holds them. Otherwise an immediate sphere overlap of
      // Radius plus Extent runs, and it includes triggers so they can be reported.
      if (kcc->BroadPhaseQueryIndex < 0 || frame.Physics3D.TryGetQueryHits(kcc->BroadPhaseQueryIndex, out hits) == false) {
        var radius = config.Radius + config.Extent;

        hits = frame.Physics3D.OverlapShape(position, FPQuaternion.Identity, Shape3D.CreateSphere(radius), layerMask ?? config.LayerMask, QueryOptions.HitStatics | QueryOptions.HitKinematics | QueryOptions.HitDynamics | QueryOptions.HitTriggers | QueryOptions.ComputeDetailedInfo);
      }

      // Clearing the index lets a scheduled query serve one movement only; the next call falls
      // back to the immediate overlap unless a new query is scheduled.
      kcc->BroadPhaseQueryIndex = -1;

      // Hits are ordered against the character center, so the first contact accepted below is the
      // one stored as nearest.
      hits.Sort(position);
      // Correct the raw movement by resolving the hits.
      var contacts = Math.Min(config.MaxContacts, hits.Count);

      // The contact budget is min(MaxContacts, hit count). Once it reaches zero the loop stops,
      // and any remaining hits are ignored, triggers included.
      for (var i = 0; i < hits.Count; ++i) {
        if (contacts <= 0) {
          break;
        }

        var hit = hits.HitsBuffer[i];

        // The overlap also returns the character's own collider, which is skipped here.
        if (entity.Raw == hit.Entity.Raw) {
          continue;
        }

        // Each branch below produces a unit normal pointing away from the surface and a depth. A
        // positive depth means the Radius sphere overlaps the surface; a negative depth means the
        // hit lies only within the Extent margin.
        var depenPoint = hit.Point;
        var depenNormal = new FPVector3();
        var depenDistance = new FP();
        var depenRadius = config.Radius;

        // Handle special hit types and variants
        if (useManifoldNormalCached) {

          // The manifold penetration was measured against the enlarged query sphere, so Extent is
          // subtracted to get the overlap of the Radius sphere.
          depenNormal = hit.Normal;
          depenDistance = hit.OverlapPenetration - config.Extent;

        } else if (hit.IsDynamic == false && hit.GetStaticCollider(frame).ShapeType == Shape3DType.Mesh) {

          // For static meshes the normal runs from the hit point to the center. Example: with
          // Radius 0.5 and the point 0.3 away, the depth is 0.2.
          depenNormal = FPVector3.Normalize(position - depenPoint, out depenDistance);
          depenDistance = depenRadius - depenDistance;

        } else {
          // One of the following:
          //  - The hit shape is a degenerate shape (triangle or edge).
          //  - The hit shape is a prefectly flat convex mesh with an "infinitly" thin edge that was converted to a degenerate triangle.

          // Degenerate shapes need special handling when the character is center is above it, otherwise
          // the normal will jump to a non-sensical value like a vertical line.

          Assert.Check(hit.IsDynamic || hit.GetStaticCollider(frame).ShapeType != Shape3DType.Terrain);

          // At this point depenDistance holds the center-to-point distance, not yet a depth.
          depenNormal = FPVector3.Normalize(position - depenPoint, out depenDistance);

          // Correct the normals sign so they always point away from the surface.
          var dot = FPVector3.Dot(position - depenPoint, hit.Normal);
          // If the center lies behind the hit normal, the direction is flipped and the distance
          // adds to the depth; if it lies in front, the distance subtracts. Example: Radius 0.5
          // with the point 0.3 away gives 0.2 in front and 0.8 behind.
          if (dot.RawValue < 0) {
            depenNormal = -depenNormal;
          } else {
            depenDistance = -depenDistance;
          }

          depenDistance += depenRadius;
        }

        // Trigger case
        if (hit.IsTrigger) {
          if (callback != null && depenDistance >= 0) {
            // Triggers are reported only when the Radius sphere touches them. They never use the
            // contact budget and never push the character.
            callback.OnCharacterTrigger3D((Core.FrameBase)frame, entity, hit);
          }
          continue;
        }

        // Penetration case
        if (depenDistance < 0) {
          // A contact beyond reach does not push. Once grounded, further non-penetrating hits
          // are skipped, but the loop goes on to the remaining hits.
          if (movementPack.Grounded) {
            continue;
          }

          // Check if the contact is making the character to slide or grounding.
          if (FPVector3.Angle(inverseGravity, depenNormal) <= config.MaxSlope) {
            // A walkable surface inside the Extent margin marks the character grounded without
            // adding any correction or contact count.
            movementPack.Grounded = true;
            movementPack.GroundNormal = depenNormal;
            continue;
          }

          // A steep surface that is out of reach still uses up one slot of the contact budget.
          --contacts;
          continue;
        }

        // User callback true/false check.
        if (callback != null && callback.OnCharacterCollision3D((Core.FrameBase)frame, entity, hit) == false) {
          // When the collision callback returns false, the contact is dropped entirely: no budget
          // use, no correction and no grounding.
          continue;
        }

        // Decrease the contacts.
        --contacts;

        // Store nearest contact.
        if (movementPack.Contacts == 0) {
          // Penetration comes only from the first accepted contact, while Correction accumulates
          // over all of them; Move compares Penetration against its thresholds.
          movementPack.NearestNormal = depenNormal;
          movementPack.Penetration = depenDistance;
        }

        // The angle between the contact normal and up (the opposite of the normalized gravity)
        // decides whether the surface is walkable or steep.
        if (FPVector3.Angle(inverseGravity, depenNormal) <= config.MaxSlope) {
          // if already grounded, this is only for sticking sideways to the ground - retain old movement pack to not lose previous depen vectors
          if (movementPack.Contacts == 0 || movementPack.Grounded == false) {
            // Set the type to horizontal in case the user is giving a direction, otherwise set it to none
            var directionDotNormal = direction.X * depenNormal.X + direction.Y * depenNormal.Y + direction.Z * depenNormal.Z;
            // Projects the input onto the ground plane as d minus n times (d·n). Example: d
            // (1,0,0) on normal (0.6,0.8,0) gives d·n = 0.6 and (0.64,-0.48,0), which normalizes
            // to (0.8,-0.6,0).
            var tangentDirection = new FPVector3(direction.X - depenNormal.X * directionDotNormal, direction.Y - depenNormal.Y * directionDotNormal, direction.Z - depenNormal.Z * directionDotNormal);
            movementPack.Tangent = tangentDirection.Normalized;
            movementPack.GroundNormal = depenNormal;
          }

          movementPack.Grounded = true;
          // The bitwise OR of the raw values is zero only when all three components are zero, so
          // zero input gives None and any other input gives Horizontal.
          movementPack.Type = (direction.X.RawValue | direction.Y.RawValue | direction.Z.RawValue) == 0 ? CharacterMovementType.None : CharacterMovementType.Horizontal;
        } else {
          // This runs only when no contact has been accepted yet, so a steep contact that follows
          // a walkable one leaves the type unchanged.
          if (movementPack.Contacts == 0) {
            // Project the horizontal velocity to the contact plan and take the y component as a direction "to the slope".
            //   |\
            // -->| \   On this slope the character would start to slide
            var slopeVelocityDotNormal = inverseGravity.X * depenNormal.X + inverseGravity.Y * depenNormal.Y + inverseGravity.Z * depenNormal.Z;
            // A positive up·n means the surface faces upward, and the slide direction is down
            // projected onto the plane, -up + n(up·n). Example: up (0,1,0) and n (0.8,0.6,0) give
            // (0.48,-0.64,0), which normalizes to (0.6,-0.8,0).
            if (slopeVelocityDotNormal > 0) {
              var slopeDirection = new FPVector3(-inverseGravity.X + depenNormal.X * slopeVelocityDotNormal, -inverseGravity.Y + depenNormal.Y * slopeVelocityDotNormal, -inverseGravity.Z + depenNormal.Z * slopeVelocityDotNormal);
              movementPack.SlopeTangent = slopeDirection.Normalized;
              movementPack.Type = CharacterMovementType.SlopeFall;
            }
          }
        }

        // Use the contact normal as a direction.
        movementPack.Contacts += 1;
        // For a single contact, the correction is the normal scaled by its depth.
        FPVector3 correctionDir;
        correctionDir.X = depenNormal.X * depenDistance;
        correctionDir.Y = depenNormal.Y * depenDistance;
        correctionDir.Z = depenNormal.Z * depenDistance;

        if (movementPack.Contacts == 1) {
          movementPack.Correction = correctionDir;
        } else {
          // t receives the length of the correction so far, and correctionNormal its direction.
          var correctionNormal = FPVector3.Normalize(movementPack.Correction, out var t);
          FPVector3 b3;
          // b3 = correctionNormal x normal, then n = b3 x correctionNormal, giving the part of the
          // new normal perpendicular to the current correction.
          b3.X = correctionNormal.Y * depenNormal.Z - correctionNormal.Z * depenNormal.Y;
          b3.Y = correctionNormal.Z * depenNormal.X - correctionNormal.X * depenNormal.Z;
          b3.Z = correctionNormal.X * depenNormal.Y - correctionNormal.Y * depenNormal.X;

          FPVector3 n;
          n.X = b3.Y * correctionNormal.Z - b3.Z * correctionNormal.Y;
          n.Y = b3.Z * correctionNormal.X - b3.X * correctionNormal.Z;
          n.Z = b3.X * correctionNormal.Y - b3.Y * correctionNormal.X;

          n = FPVector3.Normalize(n);

          // dot measures how much of the new normal lies across the current correction.
          var dot = n.X * depenNormal.X + n.Y * depenNormal.Y + n.Z * depenNormal.Z;

          FP p;
          // The raw bounds of 1 << 15 equal 0.5 in this fixed point, which has 16 fraction bits.
          // Past that bound, p is the push along n that makes the correction's projection on the
          // new normal equal the new depth. Example: correction (0.1,0,0) plus a floor contact
          // (0,1,0) with depth 0.2 gives n (0,1,0), dot 1, pdir 0 and p 0.2, so the correction
          // becomes (0.1,0.2,0).
          if (dot.RawValue > 1 << 15 || dot.RawValue < -(1 << 15)) {
            var pdir = movementPack.Correction.X * depenNormal.X + movementPack.Correction.Y * depenNormal.Y + movementPack.Correction.Z * depenNormal.Z;
            p = (depenDistance - pdir) / dot;
          } else {
            // When the normals are nearly parallel, the correction is lengthened along its own
            // direction by however much the new depth exceeds its current length.
            p = depenDistance - t;
            n = correctionNormal;
          }

          // Only positive amounts are added, so a contact the correction already satisfies never
          // shrinks it.
          if (p > 0) {
            movementPack.Correction.X += n.X * p;
            movementPack.Correction.Y += n.Y * p;
            movementPack.Correction.Z += n.Z * p;
          }
        }

        // The normals are summed here and divided after the loop.
        movementPack.AvgNormal.X += depenNormal.X;
        movementPack.AvgNormal.Y += depenNormal.Y;
        movementPack.AvgNormal.Z += depenNormal.Z;
      }

      // With one contact the sum already equals that normal; with no contacts it stays zero.
      if (movementPack.Contacts > 1) {
        movementPack.AvgNormal.X /= movementPack.Contacts;
        movementPack.AvgNormal.Y /= movementPack.Contacts;
        movementPack.AvgNormal.Z /= movementPack.Contacts;
      }

      return movementPack;
    }

    public AssetRefCharacterController3DConfig Config => _config;

    public Boolean Grounded {
      get {
        return _grounded == 1;
      }
      set {
        _grounded = value ? (byte)1 : (byte)0;
      }
    }

    public Boolean Jumped {
      get {
        return _jumped == 1;
      }
      set {
        _jumped = value ? (byte)1 : (byte)0;
      }
    }

    /// <summary>
    /// The index is stored plus one so a zeroed component reads -1, meaning no query is scheduled.
    /// Setting 5 stores 6 and reads back 5; any negative value stores 0 and reads back -1.
    /// </summary>
    public Int32 BroadPhaseQueryIndex {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _broadphaseQueryIndexPlusOne - 1;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _broadphaseQueryIndexPlusOne = value >= 0 ? value + 1 : 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Init(Core.FrameBase frame, CharacterController3DConfig config = null) {
      Init((FrameThreadSafe)frame, config);
    }

    /// <summary>
    /// Jumped and the broadphase query index are left as they are.
    /// </summary>
    public void Init(FrameThreadSafe frame, CharacterController3DConfig config = null) {
      Grounded = false;
      Velocity = default;
      SetConfig(frame, config);
    }

    public void SetConfig(FrameThreadSafe frame, CharacterController3DConfig config = null) {
      if (config == null) {
        // Note: hardcoded config access
        config = frame.FindAsset<CharacterController3DConfig>((AssetGuid)CharacterController3DConfig.DEFAULT_ID);
      }
      _config = config;
      MaxSpeed = config.MaxSpeed;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Jump(Core.FrameBase frame, Boolean ignoreGrounded = false, FP? impulse = default) {
      Jump((FrameThreadSafe)frame, ignoreGrounded, impulse);
    }
    
    public void Jump(FrameThreadSafe frame, Boolean ignoreGrounded = false, FP? impulse = default) {
      // The impulse replaces the vertical velocity rather than adding to it. Without
      // ignoreGrounded, nothing happens unless the last steer found ground.
      if (Grounded || ignoreGrounded) {
        Velocity.Y = impulse ?? frame.FindAsset<CharacterController3DConfig>(Config.Id).BaseJumpImpulse;
        Jumped = true;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Move(Core.FrameBase frame, 
                     EntityRef entity, 
                     FPVector3 direction,
                     IKCCCallbacks3D callback = default,
                     Int32? layerMask = default,
                     Boolean? useManifoldNormal = default,
                     FP? deltaTime = default) {
      Move((FrameThreadSafe)frame, entity, direction, callback, layerMask, useManifoldNormal, deltaTime);
    }

    public void Move(FrameThreadSafe frame,
                     EntityRef entity,
                     FPVector3 direction,
                     IKCCCallbacks3D callback = default,
                     Int32? layerMask = default, 
                     Boolean? useManifoldNormal = default, 
                     FP? deltaTime = default) {
      Assert.Check(frame.Has<Transform3D>(entity));

      var transform = frame.GetPointer<Transform3D>(entity);
      // An explicit delta time overrides the frame's delta time for this step only.
      var deltaTimeCached = deltaTime ?? frame.DeltaTime;

      CharacterController3DMovement movementPack;

      // ComputeRawMovement takes a pointer to this component so it can clear the broadphase query
      // index; fixed yields that pointer for the call.
      fixed (CharacterController3D* kccPtr = &this) {
        movementPack = CharacterController3D.ComputeRawMovement(frame, entity, transform, kccPtr, direction, callback, layerMask, useManifoldNormal);
      }
      // Compute the raw steer.
      ComputeRawSteer(frame, ref movementPack, deltaTimeCached);

      // Apply translation
      var movement = Velocity * deltaTimeCached;

      // Apply penetration correction
      if (movementPack.Penetration > FP.EN3) {
        // A correction is applied only when the nearest contact's depth exceeds FP.EN3. Beyond
        // MaxPenetration it is applied in full; otherwise it is scaled by PenetrationCorrection.
        var config = frame.FindAsset<CharacterController3DConfig>(Config.Id);
        if (movementPack.Penetration > config.MaxPenetration) {
          movement += movementPack.Correction;
        } else {
          movement += movementPack.Correction * config.PenetrationCorrection;
        }
      }

      transform->Position += movement;
    }

    private void ComputeRawSteer(FrameThreadSafe f, ref CharacterController3DMovement movementPack, FP dt) {
      // Grounded is taken from this tick's contacts, so a later Jump sees the result of the latest
      // Move.
      Grounded = movementPack.Grounded;
      var config = f.FindAsset<CharacterController3DConfig>(Config.Id);
      // The vertical clamp range defaults to ±100. SlopeFall lowers the floor to -MaxSlopeSpeed,
      // and None raises it to 0.
      var slopMin = -FP._100;
      var slopeMax = FP._100;

      switch (movementPack.Type) {
      case CharacterMovementType.FreeFall:
        // Gravity is applied along -Y scaled by GravityStrength, independent of GravityNormalized.
        Velocity.Y -= config.GravityStrength * dt;

        // Lateral movement
        if (config.AirControl == false || movementPack.Tangent == default) {

          // The lerp factor is dt times Braking. With Braking 5 at dt 0.02, each tick keeps 90
          // percent of the horizontal speed.
          Velocity.X = FPMath.Lerp(Velocity.X, FP._0, dt * config.Braking);
          Velocity.Z = FPMath.Lerp(Velocity.Z, FP._0, dt * config.Braking);

        } else {
          // Air control adds acceleration along the input tangent, and the horizontal clamp after
          // the switch bounds the result.
          Velocity += movementPack.Tangent * config.Acceleration * dt;
        }
        break;
      case CharacterMovementType.Horizontal:
        Velocity += movementPack.Tangent * config.Acceleration * dt;
        // dot is the speed along the tangent. Lerping X and Z, and Y unless a jump just happened,
        // toward that component bleeds off sideways drift.
        var dot = FPVector3.Dot(Velocity, movementPack.Tangent);
        var clampDirection = dot * movementPack.Tangent;

        var trans = config.Braking * dt;

        Velocity.X = FPMath.Lerp(Velocity.X, clampDirection.X, trans);
        Velocity.Z = FPMath.Lerp(Velocity.Z, clampDirection.Z, trans);
        if (Jumped == false) {
          Velocity.Y = FPMath.Lerp(Velocity.Y, clampDirection.Y, trans);
        }
        
        var magnitude = FPMath.Abs(dot); // less accurate than FPVector3.Magnitude, but it's ok
        // Only the excess along the tangent is removed. Example: dot 7 with MaxSpeed 5 subtracts 2
        // times the tangent, leaving 5 along it.
        if (magnitude > MaxSpeed) {
          Velocity -= FPMath.Sign(dot) * movementPack.Tangent * (magnitude - MaxSpeed);
        }
        break;
      case CharacterMovementType.SlopeFall:
        Velocity += movementPack.SlopeTangent * config.Acceleration * dt;
        // Caps the downward vertical speed while sliding at MaxSlopeSpeed.
        slopMin = -config.MaxSlopeSpeed;
        break;
      case CharacterMovementType.None:
        // Brake horizontal movement.
        var t = dt * config.Braking;
        // Each axis decays toward zero and snaps to zero below FP.EN1. Y is left alone on a jump
        // tick so the impulse survives.
        if (Velocity.X.RawValue != 0) {
          Velocity.X = FPMath.Lerp(Velocity.X, default, t);
          if (FPMath.Abs(Velocity.X) < FP.EN1) {
            Velocity.X = 0;
          }
        }
        if (Velocity.Z.RawValue != 0) {
          Velocity.Z = FPMath.Lerp(Velocity.Z, default, t);
          if (FPMath.Abs(Velocity.Z) < FP.EN1) {
            Velocity.Z = 0;
          }
        }
        if (Velocity.Y.RawValue != 0 && Jumped == false) {
          Velocity.Y = FPMath.Lerp(Velocity.Y, default, t);
          if (FPMath.Abs(Velocity.Y) < FP.EN1) {
            Velocity.Y = 0;
          }
        }
        // A floor of zero stops any downward Y while the character stands still.
        slopMin = default;
        break;
      }

      // Horizontal is skipped here because that case already limited speed along its tangent.
      if (movementPack.Type != CharacterMovementType.Horizontal) {
        // Test clamping only when grounded, midair horizontal movement would clamp the vertical.
        var horizontalVelocity = Velocity.XZ;
        // Velocity.XZ packs X and Z into a 2D vector, so its Y holds Z and is written back to
        // Velocity.Z. Example: (6,8) with MaxSpeed 5 becomes (3,4).
        if (horizontalVelocity.SqrMagnitude > MaxSpeed * MaxSpeed) {
          horizontalVelocity = horizontalVelocity.Normalized * MaxSpeed;
        }

        Velocity.X = horizontalVelocity.X;
        Velocity.Y = FPMath.Clamp(Velocity.Y, slopMin, slopeMax);
        Velocity.Z = horizontalVelocity.Y;
      }

      // Jumped lasts for a single steer only.
      Jumped = false;
    }

    /// <summary>
    /// The write and read order must match. _padding is not part of the stream, and the config
    /// travels as its asset id value.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (CharacterController3D*)ptr;
      serializer.Stream.Serialize(&p->_grounded);
      serializer.Stream.Serialize(&p->_jumped);
      serializer.Stream.Serialize(&p->_broadphaseQueryIndexPlusOne);
      serializer.Stream.Serialize(&p->_config.Id.Value);
      FP.Serialize(&p->MaxSpeed, serializer);
      FPVector3.Serialize(&p->Velocity, serializer);
    }
  }
}
