/*
 * Holds a character in the frozen state. On entry it restores normal gravity and max fall speed,
 * including the hit-stun variants, from the SpeedRunners settings, and turns on per-frame updates.
 * OnExecute and OnUpdate both drive movement through UpdateVelocity. OnUpdate also fires
 * FreezeEndGroup once the character reports it is no longer frozen. While super-boosting, velocity
 * is forced along the boost direction. Otherwise target velocity is zeroed and friction alone
 * decides how fast the body stops.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;

  [Serializable]
  public unsafe class Freeze_Behaviour : Quantum.StateBehaviour
  {
    public ExecuteGroupEvent FreezeEndGroup;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // Without this flag OnUpdate is not called each frame, so FreezeEndGroup could never fire.
      this.HasUpdateLogic = true;
      var speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
      // The hit-stun gravity and fall speed get the same normal values, so a freeze entered during
      // hit stun falls at the normal rate.
      targetEntityData.PhysicsBody->RuntimePhysics.Gravity = speedRunnersSettingsData.Gravity;
      targetEntityData.PhysicsBody->RuntimePhysics.FallSpeed = speedRunnersSettingsData.MaxFallSpeed;
      targetEntityData.PhysicsBody->RuntimePhysics.HitStunGravity = speedRunnersSettingsData.Gravity;
      targetEntityData.PhysicsBody->RuntimePhysics.HitStunFallSpeed = speedRunnersSettingsData.MaxFallSpeed;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      SpeedRunnersCharacter* speedRunnersCharacter;
      if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out speedRunnersCharacter))
      {
        return;
      }

      this.UpdateVelocity(frame, targetEntityData, speedRunnersCharacter);
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData,
      int currentFrame)
    {
      SpeedRunnersCharacter* speedRunnersCharacter;
      if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out speedRunnersCharacter))
      {
        return;
      }

      // FreezeEndGroup runs as soon as IsFrozen turns false, but UpdateVelocity still runs
      // afterwards in the same call.
      if (!speedRunnersCharacter->IsFrozen(frame))
      {
        this.ExecuteGroup(frame, targetEntityData, this.FreezeEndGroup);
      }

      this.UpdateVelocity(frame, targetEntityData, speedRunnersCharacter);
    }

    private void UpdateVelocity(Frame frame, CachedEntityData targetEntityData,
      SpeedRunnersCharacter* speedRunnersCharacter)
    {
      var speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

      // Super boost takes priority: velocity is set directly to direction × MaxSuperBoostVelocity,
      // and friction is left as it was.
      if (speedRunnersCharacter->IsInSuperBoost)
      {
        targetEntityData.PhysicsBody->SetVelocity(frame, speedRunnersCharacter->GetSuperBoostDirectionVector() * speedRunnersSettingsData.MaxSuperBoostVelocity);
        return;
      }

      FPVector2 totalVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
      // SignZero gives -1, 0 or 1, which is the only horizontal information the slope test
      // receives.
      FP totalVelocitySign = FPMath.SignZero(totalVelocity.X);
      // Zeroing the target velocity removes any driven motion, so only friction slows the body
      // from here on.
      targetEntityData.PhysicsBody->TargetVelocity.X = 0;
      targetEntityData.PhysicsBody->TargetVelocity.Y = 0;

      // When grounded and the slope test passes, ground friction becomes RunAcceleration and air
      // friction zero. The other friction settings below are then skipped.
      if (targetEntityData.PhysicsBody->Grounded && PhysicsUtils.IsGoingDownSlope(totalVelocitySign, targetEntityData.PhysicsBody->GroundNormal))
      {
        targetEntityData.PhysicsBody->RuntimePhysics.GroundFriction = speedRunnersSettingsData.RunAcceleration;
        targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = 0;
        return;
      }

      // 0.33 + 0.02 = 0.35 of GroundDeceleration. Example: a deceleration of 100 gives 35 for both
      // ground and air friction.
      targetEntityData.PhysicsBody->RuntimePhysics.GroundFriction = speedRunnersSettingsData.GroundDeceleration * (FP._0_33 + FP._0_02);
      targetEntityData.PhysicsBody->RuntimePhysics.AirFriction = speedRunnersSettingsData.GroundDeceleration * (FP._0_33 + FP._0_02);
    }
  }
}
