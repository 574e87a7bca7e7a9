/*
 * Sets up a jump when the state executes, shaped by JumpType. Every type marks the character as
 * jumping and slide-locked, resets the jump frame count and releases the golden hook. Ground
 * clears leftover jump velocities. Air keeps upward speed, adds a diagonal push in the stick
 * direction and sets ClearAirJump. Wall aims away from the wall at a configured angle, with its
 * own power and a shortened duration. Any other type gets the straight-up defaults. OnExit clears
 * TriggeredInstantJump for Ground and IgnoreSlideMinVelocity for Wall.
 */
using Photon.Deterministic;

namespace Quantum
{
    [System.Serializable]
    public class SpeedRunnersJump_Behaviour : StateBehaviour
    {
        /// <summary>
        /// Chooses the Ground, Air or Wall handling in OnExecute and OnExit.
        /// </summary>
        public JumpBehaviourType JumpType;
        
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {   
            if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character)) return;
            SpeedRunnersSettingsData speedRunnersSettings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
                
            // Yields -1, 0 or 1 from the sign of the stick's horizontal axis; 0 means the Air
            // branch adds no horizontal push.
            int playerInputDirection = (int)FPMath.SignZero(targetEntityData.InputBuffer->NormalizedLeftStickX(frame));
            
            character->SlideLocked = true;
            character->IsJumping = true;
            character->CurrentJumpFrames = 0;
            // Reset here, but set again below for every type, either by the Wall branch or by the
            // else branch.
            character->JumpDirection = new FPVector2(0, 1);
            
            character->ReleaseGoldenHook(frame);
            
            if (JumpType == JumpBehaviourType.Ground)
            {
                character->JumpVelocity = FPVector2.Zero;
                character->JumpVelocityBonus = FPVector2.Zero;
            }
            else if
                (JumpType == JumpBehaviourType.Air)
            {
                //
                // Vertical velocity - double jump does not give us additional height if current Y velocity is higher.
                //
                targetEntityData.PhysicsBody->SetVelocityY(frame, FPMath.Max(
                    targetEntityData.PhysicsBody->GetTotalVelocity(frame).Y, 
                    FP._0));
                
                // Prevent jump reduction.
                character->JumpVelocity.Y = FP._0;
                
                // Stick left gives (-1, 1) normalized times DoubleJumpPower, about (-0.707, 0.707)
                // times power; e.g. power 10 gives (-7.07, 7.07).
                if (playerInputDirection < FP._0)
                {
                    //
                    // Horizontal Left Wall jump
                    //
                    FPVector2 currentVelocity = targetEntityData.PhysicsBody->GlobalVelocity;
                    
                    FPVector2 requiredVelocity = new FPVector2(-1, 1).Normalized * speedRunnersSettings.DoubleJumpPower;
                    
                    targetEntityData.PhysicsBody->SetVelocityY(frame,
                        FPMath.Max(currentVelocity.Y, requiredVelocity.Y));

                    // The push is added only while moving right, against the input, which cuts or
                    // reverses that speed; leftward motion keeps its X.
                    if (currentVelocity.X > FP._0)
                    {
                        // Apply additional horizontal velocity
                        targetEntityData.PhysicsBody->SetVelocityX(frame, currentVelocity.X + requiredVelocity.X);
                    }
                }
                else if (playerInputDirection > FP._0)
                {
                    //
                    // Horizontal Right Wall jump
                    //
                    FPVector2 currentVelocity = targetEntityData.PhysicsBody->GlobalVelocity;
                    
                    FPVector2 requiredVelocity = new FPVector2(1, 1).Normalized * speedRunnersSettings.DoubleJumpPower;
                    
                    targetEntityData.PhysicsBody->SetVelocityY(frame,
                        FPMath.Max(currentVelocity.Y, requiredVelocity.Y));

                    // Mirror of the left case: only leftward motion receives the rightward push.
                    if (currentVelocity.X < FP._0)
                    {
                        // Apply additional horizontal velocity
                        targetEntityData.PhysicsBody->SetVelocityX(frame, currentVelocity.X + requiredVelocity.X);
                    }
                }
                
                // Reset flag
                character->ClearAirJump = true;
            }
            
            // This is a separate if, not else-if, so the else below also runs for Ground and Air
            // jumps.
            if (JumpType == JumpBehaviourType.Wall)
            {
                FPVector2 currentVelocity = targetEntityData.PhysicsBody->GlobalVelocity;
                // WallJumpAngle is in degrees; e.g. 60 degrees with FacingDirection -1 gives a
                // direction of (-0.5, 0.866).
                FP jumpAngle = speedRunnersSettings.WallJumpAngle * FP.Deg2Rad;
                
                character->JumpDirection = new FPVector2(
                    FPMath.Cos(jumpAngle) * targetEntityData.GameEntity->FacingDirection, 
                    FPMath.Sin(jumpAngle));
                character->JumpPower = speedRunnersSettings.WallJumpPower;
                // Keeps a share of current upward speed as a bonus; a falling character gets 0
                // rather than a downward bonus.
                character->JumpVelocityBonus.Y = 
                    FPMath.Max(FP._0, speedRunnersSettings.WallJumpUpwardMotionRetainer * currentVelocity.Y);
                // 0.5 + 0.1 + 0.05 = 0.65 of the normal jump frames; e.g. 20 frames becomes 13.
                character->JumpDuration = speedRunnersSettings.JumpFrames * (FP._0_50 + FP._0_10 + FP._0_05);

                // Only X velocity is set here; Y velocity is not changed in this branch.
                targetEntityData.PhysicsBody->SetVelocityX(frame, character->JumpDirection.X * character->JumpPower);
                
                // Need to deactivate slide so the initial revert effect can happen
                character->IgnoreSlideMinVelocity = true;
            }
            else
            {
                character->JumpDirection = new FPVector2(0, 1);
                character->JumpDuration = speedRunnersSettings.JumpFrames;
                character->JumpPower = speedRunnersSettings.JumpPower;
            }
        }

        protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out var character))
            {
                // Air jumps have no exit cleanup here; ClearAirJump stays as set in OnExecute.
                if (JumpType == JumpBehaviourType.Ground)
                {
                    // Clear instant jump flag
                    character->TriggeredInstantJump = false;
                }
                else if (JumpType == JumpBehaviourType.Wall)
                {
                    // Restore slide default values
                    character->IgnoreSlideMinVelocity = false;
                }
            }
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
        }
    }
}
