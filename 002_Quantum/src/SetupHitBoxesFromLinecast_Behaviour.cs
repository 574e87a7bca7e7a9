namespace Quantum {
  using Photon.Deterministic;
  using System.Collections.Generic;
  using Quantum;
  using Quantum.Inspector;

  /// <summary>
  /// Builds a chain of hit boxes along a line cast each update, so the chain shortens to stop at
  /// the first collider hit on the chosen layers.
  /// </summary>
  [System.Serializable]
  public unsafe class SetupHitBoxesFromLinecast_Behaviour : StateBehaviourWithEndFrame {

    [DrawWithLabel]
    public EntityVariable XPosition;
    [DrawWithLabel]
    public EntityVariable YPosition;
    public bool PositionRelativeToEntity;

    [Space(10)]
    public bool OutputToLineRenderer;

    [DrawWithLabel]
    public EntityVariable CastAngle;
    public bool AngleRelativeToEntity;
    [DrawWithLabel]
    public EntityVariable CastDistance;
    public CollisionLayer[] LinecastLayers = new CollisionLayer[0];
    [DrawWithLabel]
    public EntityVariable HitBoxesRadius;
    public HashString[] AttackDatas = new HashString[0];

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Without this flag OnUpdate would not run and no hit boxes would ever be generated.
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      // Clears every hit box on exit, not only the ones this behaviour made.
      if (targetEntityData.Combat != null) {
        targetEntityData.Combat->ClearHitBoxes(frame);
      }

      SimpleLineRenderer* simpleLineRenderer;
      // Hides the line and zeroes both points so a stale line does not linger after the state
      // ends.
      if (OutputToLineRenderer && frame.TryGetSimpleLineRenderer(targetEntityData.Entity, out simpleLineRenderer)) {
        simpleLineRenderer->Visible = false;
        simpleLineRenderer->PointA = FPVector2.Zero;
        simpleLineRenderer->PointB = FPVector2.Zero;
      }
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
      if (targetEntityData.Combat != null) {
        GenerateHitBoxes(frame, targetEntityData);
      }
    }

    private void GenerateHitBoxes(Frame frame, CachedEntityData targetEntityData) {
      List<HitBoxData> newHitBoxes = new List<HitBoxData>();

      // Convert the selected linecast layers to valid collision layer masks
      int layerMask = PhysicsUtils.LayerMaskFromCollisionLayersGroup(LinecastLayers);

      // Setup linecast origin and angle variables
      FPVector2 origin = new FPVector2(XPosition.GetValue(frame, targetEntityData), YPosition.GetValue(frame, targetEntityData));

      FPVector2 linecastOrigin = origin;
      if (PositionRelativeToEntity) {
        // Only the cast origin goes to world space; the hit box positions below stay
        // entity-relative because SetupHitBoxes takes local positions.
        linecastOrigin = frame.LocalToWorldPoint(targetEntityData.Entity, targetEntityData.Transform, linecastOrigin);
      }

      FP hitBoxRadius = HitBoxesRadius.GetValue(frame, targetEntityData);
      // The angle is rounded to whole degrees before conversion, so 44.6 and 45.4 both cast at 45
      // degrees.
      FP linecastAngle = FPMath.Round(CastAngle.GetValue(frame, targetEntityData)) * FP.Deg2Rad;
      // Direction is taken before the entity rotation is added, so the spacing of hit boxes
      // follows the unrotated, unflipped angle while the cast itself is rotated and flipped.
      FPVector2 linecastDirection = new FPVector2(FPMath.Cos(linecastAngle), FPMath.Sin(linecastAngle));
      if (AngleRelativeToEntity) {
        linecastAngle += (targetEntityData.GameEntity->RootRotation + targetEntityData.GameEntity->Rotation) * FP.Deg2Rad;
      }

      // X is multiplied by FacingDirection so the cast mirrors when the entity faces left.
      FPVector2 lastHitBoxPosition = new FPVector2(FPMath.Cos(linecastAngle) * targetEntityData.GameEntity->FacingDirection, FPMath.Sin(linecastAngle));
      FPVector2 linecastEnd = linecastOrigin + lastHitBoxPosition * CastDistance.GetValue(frame, targetEntityData);

      // Debug linecast lines in the editor time
      if (frame.RuntimeConfig.IsEditor) {
        frame.Events.DrawDebugLine(linecastOrigin, linecastEnd, ColorRGBA.Red);
      }

      // Perform linecast
      LinecastHitInfo linecastHitInfo = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, linecastOrigin, linecastEnd, linecastOrigin, layerMask);

      // If the linecast hit anything, change the cast distance to the distance from the origin to the hit point
      if (linecastHitInfo.Hit.HasValue) {
        // Unlike the line above, this circle is drawn whether or not the runtime is in the editor.
        frame.Events.DrawDebugCircle(linecastHitInfo.Hit.Value.Point, 1, ColorRGBA.Red);
        linecastEnd = linecastHitInfo.Hit.Value.Point;
      }

      // Output the final linecast to the line renderer component
      SimpleLineRenderer* simpleLineRenderer;
      if (OutputToLineRenderer && frame.TryGetSimpleLineRenderer(targetEntityData.Entity, out simpleLineRenderer)) {
        simpleLineRenderer->Visible = true;
        simpleLineRenderer->PointA = linecastOrigin;
        simpleLineRenderer->PointB = linecastEnd;
      }

      // Figure out how many hitboxes we fit within the linecast distance
      FP linecastDistance = FPVector2.Distance(linecastOrigin, linecastEnd);
      // Rounds up so the chain reaches the end: distance 5 with radius 1 gives ceil(5 / 2) = 3
      // boxes. A zero radius divides by zero.
      int hitBoxArrayLength = FPMath.CeilToInt(linecastDistance / (hitBoxRadius * 2));

      // Generate new hitboxes for each position within the cast distance
      FPVector2 hitBoxPosition = origin;

      // Remember to always specify a position relative to the entity
      HitBoxData hitBoxData = new HitBoxData {
        ID = new HashString(""),  // First one must always be index 0
        HitBoxType = HitBoxType.Default,
        HitBoxPositionType = CombatCapsulePointSetupType.ManualPosition,
        Priority = HitBoxPriority.Low,
        StartFrame = 0,
        EndFrame = -1,
        Radius = hitBoxRadius,
        AttackDatas = AttackDatas,
        PointPositions = new CombatCapsulePositionKeyFrame[1]{
          new CombatCapsulePositionKeyFrame {
            // Frame 0 with a single key frame holds the box still for the whole state.
            Frame = 0,
            Position = hitBoxPosition,
          }
        },
        PointOffsets = new CombatCapsuleOffsetKeyFrame[0]
      };
      // At least one box is always added, even when the cast distance is zero.
      newHitBoxes.Add(hitBoxData);

      // Populate the new hitbox position array to cover the distance of the linecast
      for (int i = 1; i < hitBoxArrayLength; i++) {
        hitBoxPosition += linecastDirection * hitBoxRadius * 2;
        // HitBoxData is copied into the list on each Add, so changing the ID and positions here
        // does not alter entries already added.
        hitBoxData.ID.Hash = i;

        // Remember to always specify a position relative to the entity
        hitBoxData.PointPositions = new CombatCapsulePositionKeyFrame[1]{
          new CombatCapsulePositionKeyFrame {
            Frame = 0,
            Position = hitBoxPosition,
          }
        };
        // Each box sits one diameter from the last, so neighbouring circles touch without
        // overlapping.
        newHitBoxes.Add(hitBoxData);
      }

      // Update the active hitbox array with the new array
      targetEntityData.Combat->SetupHitBoxes(frame, newHitBoxes.ToArray(), targetEntityData.GameEntity->Scale, false);
    }
  }
}
