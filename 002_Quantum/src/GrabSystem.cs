/*
 * Implements grabbing between two entities that each carry a Grab. CanGrabEntity decides whether a
 * grab may start. StartGrab links the pair, sets the target's escape countdown, picks the grabber
 * joint and fires animation events. Update then runs on both sides. On the grabbing side it places
 * the held entity at the joint plus its offsets; on the held side it runs the escape countdown
 * with mashing. StopGrab clears one side and calls itself on the partner's Grab, so both sides end
 * unlinked. Every method changes the struct in place, so it must be reached through a pointer into
 * frame memory.
 */
using Photon.Deterministic;

#pragma warning disable CS1591
namespace Quantum {
  public unsafe partial struct Grab {
    /// <summary>
    /// GrabData must be set before Reset, because Reset reads its defaults from that asset.
    /// </summary>
    internal void Initialize(Frame frame, EntityRef entity, AssetRefGrabData grabData) {
      Active = true;
      Entity = entity;
      GrabData = grabData;
      Reset(frame);
    }
    /// <summary>
    /// Copies the asset's defaults over the behaviour flags; if the asset is not found, the fields
    /// keep their values. GrabState and both entity links are left untouched.
    /// </summary>
    internal void Reset(Frame frame) {
      GrabData grabData;
      if (frame.TryFindAsset(GrabData, out grabData))
      {
        GrabbedAction = grabData.GrabbedAction;
        GrabMode = grabData.GrabMode;
        GrabDirection = grabData.GrabDirection;
        CanBeGrabbed = grabData.CanBeGrabbed;
        GrabbableOnlyByOwner = grabData.GrabbableOnlyByOwner;
      }
    }
    /// <summary>
    /// Exposes fields as fixed-point numbers. Flags become 1 or 0, Grabbing and Grabbed test
    /// GrabState, and HasItem is 1 only when the held entity resolves and is an Item. Other
    /// variables and unresolved entities give 0.
    /// </summary>
    internal FP GetValue(Frame frame, GrabVariable variable) {
      switch (variable) {
        case GrabVariable.Active: return Active ? FP._1 : FP._0;
        case GrabVariable.CanBeGrabbed: return CanBeGrabbed ? FP._1 : FP._0;
        case GrabVariable.CanEscapeGrab: return CanEscapeGrab ? FP._1 : FP._0;
        case GrabVariable.GrabbableOnlyByOwner: return GrabbableOnlyByOwner ? FP._1 : FP._0;
        case GrabVariable.RemainingFramesToEscape: return RemainingFramesToEscape;
        case GrabVariable.Grabbing: return GrabState == GrabState.Grabbing ? FP._1 : FP._0;
        case GrabVariable.Grabbed: return GrabState == GrabState.Grabbed ? FP._1 : FP._0;
        case GrabVariable.ThrowDirectionX: return ThrowDirection.X;
        case GrabVariable.ThrowDirectionY: return ThrowDirection.Y;
        case GrabVariable.StrongThrow: return StrongThrow ? FP._1 : FP._0;
        case GrabVariable.StrongUse: return StrongUse ? FP._1 : FP._0;
        case GrabVariable.HasItem:
          GameEntity* grabbedGameEntity;
          if (EntityUtils.TryGetGameEntity(frame, GrabbedEntity, out grabbedGameEntity))
          {
            return grabbedGameEntity->EntityType == GameEntityType.Item ? FP._1 : FP._0;
          }
          break;
      }
      return FP._0;
    }
    /// <summary>
    /// Counterpart of GetValue. Grabbing and Grabbed are ignored here and HasItem has no case, so
    /// GrabState and the links change only through StartGrab and StopGrab.
    /// </summary>
    internal void SetValue(Frame frame, GrabVariable variable, FP value) {
      switch (variable) {
        case GrabVariable.Active: Active = FPUtility.ToBoolean(value); break;
        case GrabVariable.CanBeGrabbed: CanBeGrabbed = FPUtility.ToBoolean(value); break;
        case GrabVariable.CanEscapeGrab: CanEscapeGrab = FPUtility.ToBoolean(value); break;
        case GrabVariable.GrabbableOnlyByOwner: GrabbableOnlyByOwner = FPUtility.ToBoolean(value); break;
        case GrabVariable.RemainingFramesToEscape: RemainingFramesToEscape = value; break;
        case GrabVariable.ThrowDirectionX: ThrowDirection.X = value; break;
        case GrabVariable.ThrowDirectionY: ThrowDirection.Y = value; break;
        case GrabVariable.StrongThrow: StrongThrow = FPUtility.ToBoolean(value); break;
        case GrabVariable.StrongUse: StrongUse = FPUtility.ToBoolean(value); break;
        case GrabVariable.Grabbing: break;
        case GrabVariable.Grabbed: break;
      }
    }
    internal void Update(Frame frame) {
      // Placement runs only on the grabbing side and only while a held entity is linked.
      if (GrabState == GrabState.Grabbing && GrabbedEntity != EntityRef.None)
      {
        GameEntity* grabberGameEntity;
        EntityUtils.TryGetGameEntity(frame, Entity, out grabberGameEntity);
        Transform2D* grabberEntityTransform;
        EntityUtils.TryGetTransform(frame, Entity, out grabberEntityTransform);
        CustomAnimator* grabberCustomAnimator;
        EntityUtils.TryGetCustomAnimator(frame, Entity, out grabberCustomAnimator);
        GameEntity* grabbedGameEntity;
        EntityUtils.TryGetGameEntity(frame, GrabbedEntity, out grabbedGameEntity);
        Transform2D* grabbedEntityTransform;
        EntityUtils.TryGetTransform(frame, GrabbedEntity, out grabbedEntityTransform);
        Grab* grabbedGrab;
        EntityUtils.TryGetGrab(frame, GrabbedEntity, out grabbedGrab);
        // The rest needs only a resolved grabber entity; a missing grabbed Grab is skipped
        // below.
        if (grabberGameEntity != default)
        {
          FPVector3 grabberJointPosition = FPVector3.Zero;
          FPVector3 grabberJointRotation = FPVector3.Zero;
          FPVector3 grabbedOffset = FPVector3.Zero;
          FPVector3 grabbedOffsetRotation = FPVector3.Zero;
          FPVector3 grabbedRotationOffset = FPVector3.Zero;
          bool flipGrabbedRotation = false;
          JointKeyFrame jointKeyFrame;
          // The animated joint is used when JointID is set and the animator has a current
          // keyframe. Otherwise the grabber's own asset gives the fixed in-place or carry pose,
          // chosen by the held side's mode. If neither applies, the joint stays at zero.
          if (JointID != default && grabberCustomAnimator != default && grabberCustomAnimator->TryGetCurrentJointsKeyFrame(frame, out jointKeyFrame))
          {
            jointKeyFrame.TryGetJointFrameTransform(JointID, out grabberJointPosition, out grabberJointRotation);
          }
          else
          {
            GrabData grabberGrabData;
            if (grabbedGrab != default && frame.TryFindAsset(GrabData, out grabberGrabData))
            {
              if (grabbedGrab->GrabMode == GrabMode.InPlace)
              {
                grabberJointPosition = grabberGrabData.InPlaceGrabPosition;
                grabberJointRotation = grabberGrabData.InPlaceGrabRotation;
              }
              else if (grabbedGrab->GrabMode == GrabMode.Carriable)
              {
                grabberJointPosition = grabberGrabData.CarryGrabPosition;
                grabberJointRotation = grabberGrabData.CarryGrabRotation;
              }
            }
          }
          // Grabber scale applies to the joint only; the held offset below is scaled by the held
          // entity's own scale.
          grabberJointPosition *= grabberGameEntity->Scale;
          GrabData grabbedGrabData;
          if (grabbedGrab != default && frame.TryFindAsset(grabbedGrab->GrabData, out grabbedGrabData))
          {
            // The offset is looked up by the grabber's ID, so different grabbers can hold the same
            // object differently.
            grabbedGrabData.GetGrabOffset(grabberGameEntity->ID, out grabbedOffset, out grabbedRotationOffset, out grabbedOffsetRotation, out flipGrabbedRotation);
            grabbedOffset *= grabbedGameEntity->Scale;
          }
          grabberJointPosition += grabbedOffset;
          // Facing -1 mirrors the pose: the Y and Z Euler angles of both rotations are negated,
          // while X is kept.
          if (grabberGameEntity->FacingDirection == -1)
          {
            grabberJointRotation.Y *= -1;
            grabberJointRotation.Z *= -1;
            grabbedOffsetRotation.Y *= -1;
            grabbedOffsetRotation.Z *= -1;
          }
          // Joint rotation is composed with the offset rotation. GlobalPoint then places
          // grabbedRotationOffset using the joint position, this rotation and unit scale, giving a
          // point in the grabber's local space.
          var grabbedRotation = FPQuaternion.Euler(grabberJointRotation) * FPQuaternion.Euler(grabbedOffsetRotation);
          var grabbedTargetPosition = MathUtils.GlobalPoint(grabbedRotationOffset, grabberJointPosition, grabbedRotation, FPVector3.One);
          // With the flip flag, the final rotation keeps only the offset rotation. The position
          // already computed is unaffected.
          if (flipGrabbedRotation)
          {
            grabbedRotation = FPQuaternion.Euler(grabbedOffsetRotation);
          }
          // Only X and Y pass through the grabber's 2D transform; Z keeps its local value for the
          // 3D pose.
          var grabbedTargetPositionWorld = MathUtils.LocalToWorldPoint(frame, Entity, grabberEntityTransform, grabbedTargetPosition.ToFPVector2());
          grabbedTargetPosition.X = grabbedTargetPositionWorld.X;
          grabbedTargetPosition.Y = grabbedTargetPositionWorld.Y;
          if (grabbedGrab != default)
          {
            // Any other direction value leaves the held entity's facing unchanged.
            switch (grabbedGrab->GrabDirection)
            {
              case GrabDirection.FaceTowardsGrabber: grabbedGameEntity->FacingDirection = -grabberGameEntity->FacingDirection; break;
              case GrabDirection.FaceAgainstGrabber: grabbedGameEntity->FacingDirection = grabberGameEntity->FacingDirection; break;
            }
          }
          // The held entity's body is teleported to the 2D target each frame rather than moved by
          // physics.
          PhysicsSystem.TeleportEntity(frame, GrabbedEntity, grabbedTargetPositionWorld, true);
          if (grabbedGameEntity != default)
          {
            // Z rotation of facing × (root rotation + rotation) taken from the grabber, composed
            // with the grab rotation. Example: facing -1 with angles 10 and 20 gives -30.
            FPQuaternion transformRotation = FPQuaternion.Euler(new FPVector3(0, 0, grabberGameEntity->FacingDirection * (grabberGameEntity->RootRotation + grabberGameEntity->Rotation)));
            grabbedGameEntity->Position3D = grabbedTargetPosition;
            grabbedGameEntity->Rotation3D = transformRotation * grabbedRotation;
          }
        }
      }
      // Escape runs on the held side only, and only while CanEscapeGrab is set.
      if (GrabState == GrabState.Grabbed && CanEscapeGrab)
      {
        RemainingFramesToEscape = FrameCountUtils.UpdateFrameCountdown(frame, RemainingFramesToEscape);
        CombatSettingsData combatSettings = frame.SimulationConfig.GetCombatSettingsData(frame);
        InputBuffer* inputBuffer;
        // Mashing counts only while more than GrabEscapeMinFrames remain, and the input is read
        // from this held entity. One press can still cross the floor: with 12 remaining, a minimum
        // of 10 and a reduction of 5, the count drops to 7. After that, only the countdown lowers
        // it.
        if (RemainingFramesToEscape > combatSettings.GrabEscapeMinFrames && EntityUtils.TryGetInputBuffer(frame, Entity, out inputBuffer))
        {
          if (inputBuffer->IsButtonJustPressed(combatSettings.GrabEscapeButton))
          {
            RemainingFramesToEscape -= combatSettings.GrabButtonMashReducedFrames;
          }
          // Any of the four directions counts. A button press and a direction on the same frame
          // both subtract.
          if (inputBuffer->IsDirectionJustPressed(InputDirection.Up)
            || inputBuffer->IsDirectionJustPressed(InputDirection.Down)
            || inputBuffer->IsDirectionJustPressed(InputDirection.Left)
            || inputBuffer->IsDirectionJustPressed(InputDirection.Right))
          {
            RemainingFramesToEscape -= combatSettings.DirectionMashReducedFrames;
          }
        }
        // An escape stops the grab from the held side, which also releases the grabber.
        if (FrameCountUtils.IsFrameCountDownComplete(RemainingFramesToEscape))
        {
          StopGrab(frame);
        }
      }
    }
    /// <summary>
    /// Makes no eligibility checks of its own; those live in CanGrabEntity. This entity becomes
    /// Grabbing and the target becomes Grabbed with a link back.
    /// </summary>
    internal void StartGrab(Frame frame, CombatSettingsData combatSettingsData, Grab* target) {
      bool hasExitState = false;
      bool enterExitState = false;
      GrabState = GrabState.Grabbing;
      GrabbedEntity = target->Entity;
      RemainingFramesToEscape = FP._0;
      target->GrabState = GrabState.Grabbed;
      target->GrabberEntity = Entity;
      // Escape time is the default plus the grabber's damage times the multiplier; for example,
      // default 60, damage 20 and multiplier 0.5 give 70. A grabber with stamina but no damage
      // instead gets the stamina default, which replaces the value rather than adding to it.
      target->RemainingFramesToEscape = combatSettingsData.DefaultGrabFrames;
      frame.Events.OnEntityStartGrab(target->Entity);
      CombatDamage* grabberCombatDamage;
      if (EntityUtils.TryGetCombatDamage(frame, Entity, out grabberCombatDamage))
      {
        FP damageMultiplier = combatSettingsData.GrabFramesDamageMultiplier;
        target->RemainingFramesToEscape += grabberCombatDamage->Damage * damageMultiplier;
      }
      else
      {
        CombatStamina* grabberCombatStamina;
        if (EntityUtils.TryGetCombatStamina(frame, Entity, out grabberCombatStamina))
        {
          target->RemainingFramesToEscape = combatSettingsData.DefaultStaminaGrabFrames;
        }
      }
      GrabData grabberGrabData, targetGrabData;
      frame.TryFindAsset(GrabData, out grabberGrabData);
      frame.TryFindAsset(target->GrabData, out targetGrabData);
      GameEntity* targetGameEntity;
      if (EntityUtils.TryGetGameEntity(frame, target->Entity, out targetGameEntity))
      {
        // Carriable targets switch to a 3D transform, so Update's 3D position and rotation take
        // effect.
        targetGameEntity->UseTransform3D = targetGrabData != null && targetGrabData.GrabMode == GrabMode.Carriable;
        // Snaps the target into place in this same frame. JointID is chosen only further down, so
        // this placement uses its earlier value, which is 0 after a StopGrab.
        Update(frame);
        // GrabberIsOwner hands ownership of the target to the grabber.
        if (targetGrabData != null && targetGrabData.GrabberIsOwner)
        {
          targetGameEntity->Owner = Entity;
        }
      }
      StateMachine* grabberAnimationController, grabbedAnimationController;
      // The joint choice and the animation events need both assets and both state machines; if any
      // is missing, JointID is left unchanged.
      if (grabberGrabData != null && targetGrabData != null && EntityUtils.TryGetStateMachine(frame, Entity, out grabberAnimationController) && EntityUtils.TryGetStateMachine(frame, target->Entity, out grabbedAnimationController))
      {
        // The mode comes from the target and the joint from the grabber's asset for that mode.
        // ManualPosition stores 0, so Update falls back to the fixed pose.
        switch (target->GrabMode)
        {
          case GrabMode.InPlace:
            {
              var grabJoint = grabberGrabData.InPlaceGrabJoint;
              switch (grabJoint)
              {
                case GrabJoint.GrabSlot: JointID = CombatSettingsData.GrabSlotID.Hash; break;
                case GrabJoint.ItemSlot: JointID = CombatSettingsData.ItemSlotID.Hash; break;
                case GrabJoint.Custom: JointID = grabberGrabData.InPlaceGrabJointID.Hash; break;
                case GrabJoint.ManualPosition: JointID = 0; break;
              }
              grabberAnimationController->ExecuteEventGroup(frame, StateGroupEvent.OnGrabInPlace);
              break;
            }
          case GrabMode.Carriable:
            {
              switch (grabberGrabData.CarryGrabJoint)
              {
                case GrabJoint.GrabSlot: JointID = CombatSettingsData.GrabSlotID.Hash; break;
                case GrabJoint.ItemSlot: JointID = CombatSettingsData.ItemSlotID.Hash; break;
                case GrabJoint.Custom: JointID = grabberGrabData.CarryGrabJointID.Hash; break;
                case GrabJoint.ManualPosition: JointID = 0; break;
              }
              grabberAnimationController->ExecuteEventGroup(frame, StateGroupEvent.OnGrabCarriable);
              break;
            }
        }
        grabbedAnimationController->ExecuteEventGroup(frame, StateGroupEvent.OnGrabbed);
        // The target's asset names the state the held entity's state machine is told to enter; the
        // exit-state outputs are discarded.
        grabbedAnimationController->NotifyStateEvent(frame, targetGrabData.GrabbedNotificationMode, targetGrabData.GrabbedState.Hash, out hasExitState, out enterExitState);
      }
    }
    /// <summary>
    /// Works from either side. It clears this side and then calls itself on the partner, whose link
    /// back is still set. doRebound is passed along, so both sides treat the release the same way.
    /// </summary>
    internal void StopGrab(Frame frame, bool doRebound = true) {
      Combat* combat;
      EntityUtils.TryGetCombat(frame, Entity, out combat);
      bool resetGrabber = false;
      bool resetGrabbed = false;
      bool isKnockedOut = false;
      if (combat != null && combat->KnockedOut)
      {
        isKnockedOut = true;
      }
      if (GrabState == GrabState.Grabbed)
      {
        CombatData combatData;
        // The held side rebounds on release unless it is knocked out or rebound is turned off.
        if (doRebound && !isKnockedOut && combat != default && frame.TryFindAsset(combat->CombatData, out combatData))
        {
          combat->OnRebound(frame, combatData, FP._0);
        }
        GameEntity* targetGameEntity;
        if (EntityUtils.TryGetGameEntity(frame, Entity, out targetGameEntity))
        {
          // Undoes the 3D placement and rotation that Update applied while the entity was held.
          targetGameEntity->UseTransform3D = false;
          targetGameEntity->Rotation = 0;
          targetGameEntity->RootRotation = 0;
        }
        frame.Events.OnEntityStopGrab(Entity);
        resetGrabber = true;
      }
      else if (GrabState == GrabState.Grabbing)
      {
        StateMachine* grabbedAnimationController;
        GrabData grabberGrabData;
        if (doRebound && !isKnockedOut)
        {
          // On the grabbing side, the release state from this entity's own asset is triggered.
          if (EntityUtils.TryGetStateMachine(frame, Entity, out grabbedAnimationController) && frame.TryFindAsset(GrabData, out grabberGrabData))
          {
            bool hasExitState, enterExitState;
            grabbedAnimationController->NotifyStateEvent(frame, grabberGrabData.GrabReleaseNotificationMode, grabberGrabData.GrabReleaseState.Hash, out hasExitState, out enterExitState);
          }
        }
        resetGrabbed = true;
      }
      GrabState = GrabState.None;
      RemainingFramesToEscape = FP._0;
      JointID = 0;
      CanEscapeGrab = false;
      // An entity still linked to both a grabber and a held entity returns to Grabbing. The
      // resetGrabbed branch below then skips releasing what it holds.
      if (GrabberEntity != EntityRef.None && GrabbedEntity != EntityRef.None)
      {
        GrabState = GrabState.Grabbing;
      }
      // Release order when held B escapes from A: B clears its state and calls A. A takes the
      // Grabbing path and calls B again. B, now None, does nothing and returns, and then A and B
      // clear their links.
      if (resetGrabber)
      {
        Grab* grabberGrab;
        if (EntityUtils.TryGetGrab(frame, GrabberEntity, out grabberGrab))
        {
          grabberGrab->StopGrab(frame, doRebound);
        }
        GrabberEntity = EntityRef.None;
      }
      else if (resetGrabbed && GrabState == GrabState.None)
      {
        Grab* grabbedGrab;
        if (EntityUtils.TryGetGrab(frame, GrabbedEntity, out grabbedGrab))
        {
          grabbedGrab->StopGrab(frame, doRebound);
        }
        GrabbedEntity = EntityRef.None;
      }
    }
    /// <summary>
    /// Both sides must be active, this side idle, and the target grabbable and not already held.
    /// </summary>
    internal bool CanGrabEntity(Frame frame, CombatEntity target) {
      if (Active == false)
      {
        return false;
      }
      if (target.Grab == default)
      {
        return false;
      }
      if (target.Grab->Active == false || target.Grab->CanBeGrabbed == false || target.Grab->GrabState == GrabState.Grabbed || GrabState != GrabState.None)
      {
        return false;
      }
      Grab* targetGrabber;
      GrabData targetGrabberGrabData;
      // A target that is itself holding something is refused when the asset of the entity it holds
      // sets BlockGrabberFromBeingGrabbed.
      if (target.Grab->GrabState == GrabState.Grabbing && EntityUtils.TryGetGrab(frame, target.Grab->GrabbedEntity, out targetGrabber) && frame.TryFindAsset(targetGrabber->GrabData, out targetGrabberGrabData) && targetGrabberGrabData.BlockGrabberFromBeingGrabbed)
      {
        return false;
      }
      GameEntity* targetGameEntity;
      // Owner-only targets accept only their original owner. If the target's game entity cannot be
      // resolved, this check is skipped.
      if (target.Grab->GrabbableOnlyByOwner && EntityUtils.TryGetGameEntity(frame, target.Grab->Entity, out targetGameEntity) && Entity != targetGameEntity->OriginalOwner)
      {
        return false;
      }
      // Targets without combat data skip the intangibility, invincibility and knocked-down checks.
      if (target.Combat != default)
      {
        if (target.Combat->HasIntangibility())
        {
          return false;
        }
        if (target.Combat->HasInvincibility())
        {
          return false;
        }
        if (target.Combat->IsDown)
        {
          return false;
        }
      }
      return true;
    }
  }
}
#pragma warning restore CS1591
