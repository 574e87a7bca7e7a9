/*
 * Runs per-tick character control for every entity the filter matches. Update takes either player
 * input or one of seven bot steering routines, blends in the current surface's properties, and
 * then applies slope sliding, stun and get-up phases, drag, acceleration, speed caps, jumps,
 * dashes, rockets and emotes, respawning or eliminating characters that fall. OnCollision3D writes
 * Grounded, groundNormal, currentSurface and position corrections into the FallGirl component, and
 * Update reads them. CreatePlayer, OnReset and Spawn place characters using the frame globals
 * RoundPlayerCount, TeamACount, TeamBCount and SpawnOffset to pick slots. OnInit must fill the
 * cached component getter before any method that looks up other characters runs.
 */
using Photon.Deterministic;
using Quantum.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System;

namespace Quantum {
  
  public unsafe partial class MovementSystem : SystemMainThreadFilter<MovementSystem.FallGirlFilter>, ISignalOnPlayerDataSet, ISignalOnCollision3D, ISignalOnTrigger3D, IRoundReset, ISignalUseEmote {
    /// <summary>
    /// Cached accessor for the filter's component set, filled in OnInit and used by UseEmote,
    /// HandleHugging, DoPunch, DoHug and OnCollision3D to read another character's FallGirl,
    /// transform and body by entity.
    /// </summary>
    private ComponentGetter<FallGirlFilter> fallGirlGetter;
    /// <summary>
    /// Prepares each remaining character for the next round. Entities whose Finished is 2 are
    /// destroyed, and the rest are cleared and given alternating teams. Bots get fresh random
    /// timers and difficulty, and each character respawns with a deterministic slot.
    /// RoundPlayerCount counts up from whatever value the global holds when this runs.
    /// </summary>
    public void OnReset(Frame f) {
      OnInit(f);
      MapConfig map = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);
      int loc = map.StartLocation;
      
      // The iterator's own pointer is not used; each entity is re-read with TryGetPointer before
      // being modified or destroyed.
      foreach (var (e, fg) in f.Unsafe.GetComponentBlockIterator<FallGirl>()) {
        FallGirl* fg2;
        if (f.Unsafe.TryGetPointer<FallGirl>(e, out fg2))
        { 
          // player didnt make it to the end, next round they are gone
          if (fg2->Finished == 2)
          {
            // Finished 2 is the value EliminatePlayer writes, so only eliminated characters are
            // removed here. The continue skips team counting, which keeps TeamACount and
            // TeamBCount limited to survivors.
            f.Destroy(e);
            continue;
          }
          // Surviving characters have their spawn point, surface, ground normal and finish state
          // reset. A positive Finished would otherwise block respawning and steering in Update.
          fg2->SpawnLocation = map.StartLocation;
          fg2->currentSurface = map.defaultSurface.Id;
          fg2->groundNormal = FPVector3.Up;
          fg2->Finished = 0;
          f.Global->RoundPlayerCount += 1;
          // Team is the parity of the running count. The first survivor raises the count to 1 and
          // joins team 1, the second raises it to 2 and joins team 0, so the two team counts never
          // differ by more than one.
          fg2->TeamID = f.Global->RoundPlayerCount % 2;
          if (fg2->TeamID == 0)
            f.Global->TeamACount++;
          else if (fg2->TeamID == 1)
            f.Global->TeamBCount++;
          if (fg2->AIControl){
            fg2->WaypointIndex = -1;
            fg2->CurrentAction = 0;
            // AIType selects the routine Update dispatches to: 2 for football, 5 for rocket and 3
            // for maps with a grid, with 0 otherwise. A non-negative OverrideAIType replaces that
            // choice. Spawn may later change it to 1 through StartAIGridSearch.
            if (map.type == LevelType.TEAM_FOOTBALL)
              fg2->AIType = 2;
            else if (map.type == LevelType.TEAM_ROCKET)
              fg2->AIType = 5;
            else if (map.HasAstarGrid)
              fg2->AIType = 3;
            else
              fg2->AIType = 0;

            if (map.OverrideAIType >= 0)
              fg2->AIType = map.OverrideAIType;
            fg2->SequenceIndex = -1;
            fg2->AIControl = true;
            // RNG->Next returns a value in [0,1), so Difficulty lands between the configured
            // minimum and maximum. HandleAIMovement later uses it as the bot's steering magnitude
            // on flat ground.
            fg2->Difficulty = FPMath.Lerp(f.RuntimeConfig.MinBotDifficulty, f.RuntimeConfig.MaxBotDifficulty, f.RNG->Next());
            // Places the stuck reference far away, so the first two-second stuck check in
            // HandleAIMovementWaypoint sees a large displacement and does not step the bot back.
            fg2->StuckPosition = FPVector3.One * 1000;
            // The first random jump fires 5 to 15 seconds in. For example, a roll of 0.3 gives 8
            // seconds.
            fg2->RandomJumpTimer = 5 + f.RNG->Next() * 10;
            fg2->BotTriggerIndex = -1;
            // Gives a start delay of 0.1 to 0.85 seconds, because the waypoint routine returns
            // without steering while WaitTimer is positive.
            fg2->WaitTimer = FP._0_10 + f.RNG->Next() * FP._0_75;
            fg2->AITriggerTimer = f.RNG->Next() * FP._0_50;
          }
          // Passing false makes Spawn pick the slot from SpawnOffset plus RoundPlayerCount instead
          // of the random generator, so survivors are spread over distinct cells.
          Spawn(f, e, (int)fg2->Player, loc, false);
        }
      }
    }

    /// <summary>
    /// Must run before the getter is used; OnReset calls it again so the getter is refreshed at
    /// every round start.
    /// </summary>
    public override void OnInit(Frame f) {
      fallGirlGetter = f.Unsafe.ComponentGetter<FallGirlFilter>();
    }
    
    /// <summary>
    /// Decides this tick's steering and jump for one character and then advances its state timers.
    /// It applies drag, acceleration and the speed cap, and finally hands off to the jump, dash,
    /// rocket, emote and slide-dash helpers. The order matters: LimitSpeed must run after
    /// acceleration, and the collision bookkeeping flags are cleared last.
    /// </summary>
    public override void Update(Frame f, ref FallGirlFilter filter) {
      FPVector2 moveInput = FPVector2.Zero;
      FPVector2 dirInput = FPVector2.Zero;
      bool jumpInput = false, forceSlide = false;
      
      // Before GameStart both inputs stay zero, so characters still fall and slide but cannot
      // steer or jump.
      if (f.Global->GameStart) {
        if (!filter.fg->AIControl) {
          Input* input = f.GetPlayerInput(filter.fg->Player);
          // moveInput keeps the raw direction for HandleDash, while dirInput is later scaled by
          // hugging, sliding, stun and get-up.
          moveInput = dirInput = input->MoveInput;
          jumpInput = input->Jump.WasPressed;
        } else {
          // AITriggerTimer only counts down here; no shown code reads it.
          filter.fg->AITriggerTimer -= f.DeltaTime;
          
          if (filter.fg->AIType == 0)
            HandleAIMovementWaypoint(f, ref filter, ref dirInput, ref jumpInput);
          else if (filter.fg->AIType == 1)
            HandleAIMovementGrid(f, ref filter, ref dirInput, ref jumpInput);
          else if (filter.fg->AIType == 2)
            HandleAIMovementFootball(f, ref filter, ref dirInput, ref jumpInput);
          else if (filter.fg->AIType == 3)
            HandleAIMovementAstar(f, ref filter, ref dirInput, ref jumpInput);
          else if (filter.fg->AIType == 4)
            HandleAIMovementLaser(f, ref filter, ref dirInput, ref jumpInput);
          else if (filter.fg->AIType == 5)
            HandleAIMovementRocket(f, ref filter, ref dirInput, ref jumpInput);
          else if (filter.fg->AIType == 6)
            HandleAIMovementBlock(f, ref filter, ref dirInput, ref jumpInput);
          
          // For bots the dash direction equals the steering result.
          moveInput = dirInput;
        }
      }

      // Runs even before GameStart, so an active hug keeps pinning or slowing the character.
      HandleHugging(f, ref filter, ref dirInput);
      
      // currentSurface is set by Spawn and OnCollision3D; every per-surface value below comes from
      // this asset.
      SurfaceDef surface = f.FindAsset<SurfaceDef>(filter.fg->currentSurface);
      
      // IgnoreCollision drops by one each tick, and OnCollision3D ignores mesh contacts while it
      // is positive. A value of 3 therefore skips mesh contacts until three more ticks have
      // passed.
      filter.fg->IgnoreCollision--;
      // Each multiplier eases toward the surface target by DeltaTime times ChangeSpeed. With
      // DeltaTime 1/60 and ChangeSpeed 6, each tick closes a tenth of the remaining gap, so
      // crossing onto a new surface changes speed gradually.
      filter.fg->surfaceSpeedMultiplier = FPMath.Lerp(filter.fg->surfaceSpeedMultiplier, surface.speedMultiplier, f.DeltaTime * surface.ChangeSpeed);
      filter.fg->surfaceDragMultiplier = FPMath.Lerp(filter.fg->surfaceDragMultiplier, surface.dragMultiplier, f.DeltaTime * surface.ChangeSpeed);
      filter.fg->surfaceAccelerationMultiplier = FPMath.Lerp(filter.fg->surfaceAccelerationMultiplier, surface.accelerationMultiplier, f.DeltaTime * surface.ChangeSpeed);

      // While OldGrounded is still positive after leaving the ground, the last surface effect is
      // kept; it is cleared only once OldGrounded has dropped to zero or below.
      if (filter.fg->Grounded)
        filter.fg->EffectID = surface.EffectID;
      else if (filter.fg->OldGrounded <= 0)
        filter.fg->EffectID = -1;
      
      // An auto-jump surface forces the jump input. If the character is sliding, forceSlide also
      // makes HandleJump fire without the grounded and cooldown checks.
      if (surface.AutoJump) {
        jumpInput = true;
        if (surface.RecoverDash)
          filter.fg->RecoverDash = true;
        if (filter.fg->Sliding) 
          forceSlide = true;
      }

      // The Reset flag makes the PlayerReset event fire only once per contact sequence; Spawn
      // clears the flag again.
      if (surface.SpawnOnContact && !filter.fg->Reset) {
        filter.fg->Reset = true;
        f.Events.PlayerReset(filter.fg->Player, filter.t->Position, filter.t->EulerAngles.Y, surface.ResetEffectID);
      }
      
      MapConfig currentLevel = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);
      
      // While resetting, SURVIVE levels eliminate an unfinished character, and DEFAULT and
      // TEAM_ROCKET levels respawn it after 0.5 seconds. Other level types stay frozen. Zeroing
      // velocity and returning skips all movement, jumps, emotes and the end-of-tick flag
      // clearing.
      if (filter.fg->Reset) {
        filter.fg->ResetTimer += f.DeltaTime;
        if (currentLevel.type == LevelType.SURVIVE && filter.fg->Finished <= 0)
        {
          EliminatePlayer(f, filter.fg, filter.e);
        }
        else if (currentLevel.type == LevelType.DEFAULT || currentLevel.type == LevelType.TEAM_ROCKET)
          {
            if (filter.fg->ResetTimer > FP._0_50 && filter.fg->Finished <=0 )
              Spawn(f, filter.e, (int)filter.fg->Player, filter.fg->SpawnLocation);
          }
        filter.b->Velocity = FPVector3.Zero;
        return;
      }
      
      // The force field eases toward the surface value at a rate of 6 per second and is added
      // straight to position. It bypasses drag and LimitSpeed entirely.
      filter.fg->SurfaceForceField = FPVector2.Lerp(filter.fg->SurfaceForceField, surface.ForceField, f.DeltaTime * 6);
      
      FPVector2 surfaceRF = filter.fg->SurfaceForceField * f.DeltaTime;
      filter.t->Position += surfaceRF.XOY;
      
      // A rotating surface turns the offset from SurfaceRotationPivot by this tick's angles and
      // adds only the change, carrying the character around the pivot.
      if (surface.RotateAxis != default) {
        FPVector3 rotDir = filter.t->Position - filter.fg->SurfaceRotationPivot;
        FPVector3 eulerRot = FPQuaternion.Euler(surface.RotateAxis.X * f.DeltaTime, surface.RotateAxis.Y * f.DeltaTime, surface.RotateAxis.Z * f.DeltaTime) * rotDir - rotDir;
        filter.t->Position += eulerRot;
      }
      
      // A slide can end only after 0.75 seconds. It ends when horizontal speed falls under a
      // threshold that rises from 0.75 toward 2.5 with SlideTime, and only when the character has
      // been grounded for a while (OldGrounded above 2) or RecoverDash is set.
      if (filter.fg->Sliding){
        filter.fg->SlideTime += f.DeltaTime;
        if (filter.fg->SlideTime > FP._0_75)
        {
          // Example: at SlideTime 1 the interpolation factor is 0.5, so the threshold is 0.75 +
          // 0.5 × 1.75 = 1.625.
          if (filter.b->Velocity.XZ.Magnitude <FPMath.Lerp(FP._0_75, FP._2 + FP._0_50, filter.fg->SlideTime * FP._0_50))
          {
            if (filter.fg->OldGrounded > 2 || filter.fg->RecoverDash)
            {
              filter.fg->Sliding = false;
              filter.fg->RecoverDash = false;
            }
          }
        }
      }
      
      // This is the slope angle in degrees. While jumping it is scaled toward slopeFallFactor as
      // FallVelocity approaches 6, which changes how steep a landing counts.
      FP angleMultiplier = FPVector3.Angle(filter.fg->groundNormal, FPVector3.Up);
      if (filter.fg->Jumping)
        angleMultiplier *= FPMath.Lerp(1, surface.slopeFallFactor, filter.fg->FallVelocity / 6);
      
      // Grounded characters on slopes steeper than the surface's slopeLimit start sliding, unless
      // they are stunned.
      if (!filter.fg->Sliding && filter.fg->Grounded && (angleMultiplier > surface.slopeLimit && !filter.fg->Stunned)) {
        filter.fg->SlideTime = 0;
        filter.fg->Sliding = true;
      }

      // Finished characters and pre-start frames lose steering and jump only after the slope
      // logic, so they can still begin sliding.
      if (!f.Global->GameStart || filter.fg->Finished > 0) {
        dirInput = FPVector2.Zero;
        jumpInput = false;
      }
      
      // The control goal drops to 0 on nearly flat ground (normal.Y above 0.97) once OldGrounded
      // is positive. SlideControlMultiplier eases toward the goal at one unit per second, so
      // steering fades out gradually.
      if (filter.fg->Sliding) {
        FP slideControlMultiplierGoal = 1;
        if (filter.fg->OldGrounded > 0 && filter.fg->groundNormal.Y > 1-FP._0_03)
          slideControlMultiplierGoal = 0;
        // On IgnoreFlatSlide surfaces the goal depends on whether the horizontal facing points
        // into the ground normal. Because the dot product is multiplied by 50, a dot of -0.02 is
        // already enough to move the goal to 0.
        if (surface.IgnoreFlatSlide) {
          FPVector3 forward = filter.t->Forward;
          forward.Y = 0;
          FP dot = FPVector3.Dot(filter.fg->groundNormal, forward);
          if (dot < 0)
            slideControlMultiplierGoal = FPMath.Lerp(1, 0, FPMath.Abs(dot) * 50);
          else
            slideControlMultiplierGoal = 1;
        }
        
        filter.fg->SlideControlMultiplier = FPMath.Lerp(filter.fg->SlideControlMultiplier, slideControlMultiplierGoal, f.DeltaTime * 1);
        // Steering scale runs from 1.5 on a vertical normal down to 0.15 × surface × character
        // multipliers on flat ground. For example, with both multipliers at 1, flat-ground sliding
        // keeps 15% of the input.
        FP groundXMultiplier = FPMath.Lerp(1 + FP._0_50, FP._0_05 * 3 * surface.SlideControlMultiplier * filter.fg->SlideControlMultiplier, filter.fg->groundNormal.Y);
        dirInput *= groundXMultiplier;
      }

      // Stun removes steering. While getting up, steering ramps back as StunTimer × 2, reaching
      // full input at 0.5 seconds into the phase.
      if (filter.fg->Stunned)
        dirInput = FPVector2.Zero;
      
      if (filter.fg->GettingUp > 0)
        dirInput = FPVector2.Lerp(FPVector2.Zero, dirInput, filter.fg->StunTimer * 2);
      
      // Input is normalized only above length 1, so partial analog input keeps a lower speed.
      // IsMoving counts any non-zero input, including input the 0.1 dead zone later removes.
      FPVector3 inputXZ = new FPVector3(dirInput.X, 0, dirInput.Y);
      FP maxInputSpeed = inputXZ.Magnitude;
      
      if (maxInputSpeed > 1)
        inputXZ = inputXZ.Normalized;
      // IsMoving is set before the dead zone and the stun check, so it reflects the requested
      // input rather than actual acceleration.
      if (inputXZ != default)
        filter.fg->IsMoving = true;
      else
        filter.fg->IsMoving = false;
     
      
      // Facing turns toward the input at 2 per second while hugging another character, 3 while
      // sliding and 10 otherwise, and only when not stunned and TauntTimer is negative.
      if (inputXZ != default && !filter.fg->Stunned &&  filter.fg->TauntTimer < 0) {
        if (filter.fg->HugMode == 2)
          filter.t->Rotation = FPQuaternion.Slerp(filter.t->Rotation, FPQuaternion.LookRotation(inputXZ, FPVector3.Up, true), f.DeltaTime * 2);
        else if (filter.fg->Sliding)
          filter.t->Rotation = FPQuaternion.Slerp(filter.t->Rotation, FPQuaternion.LookRotation(inputXZ, FPVector3.Up, true), f.DeltaTime * 3);
        else
          filter.t->Rotation = FPQuaternion.Slerp(filter.t->Rotation, FPQuaternion.LookRotation(inputXZ, FPVector3.Up, true), f.DeltaTime * 10);
      } else if (!filter.fg->Stunned){
        // With no input, get-up phase 1 turns the character face-down, and phase 2 turns it
        // upright along its horizontal forward.
        if (filter.fg->GettingUp == 1){
          FPVector3 rot = -FPVector3.Up;
          filter.t->Rotation = FPQuaternion.Slerp(filter.t->Rotation, FPQuaternion.LookRotation(rot, filter.t->Up, false), f.DeltaTime * 4);
        }
        else if (filter.fg->GettingUp == 2){
          FPVector3 rot = filter.t->Forward;
          rot.Y = 0;
          rot = rot.Normalized;
          filter.t->Rotation = FPQuaternion.Slerp(filter.t->Rotation, FPQuaternion.LookRotation(rot, FPVector3.Up, true), f.DeltaTime * 4);
        }
      }

      // The dead zone is applied after rotation, so inputs below 0.1 still turn the character but
      // add no acceleration.
      if (maxInputSpeed < FP._0_10)
        inputXZ = FPVector3.Zero;
      
      FP dragMultiplier = 1;
      filter.fg->HitTimer-= f.DeltaTime;
      filter.fg->HexaTimer-= f.DeltaTime; 

      // While stunned, velocity gains 5 upward per second, which softens gravity. StunTimer runs
      // 1.75 times faster when the character has touched ground recently.
      if (filter.fg->Stunned) {
        filter.b->Velocity.Y += 5 * f.DeltaTime;
        if (filter.fg->OldGrounded > 0)
          filter.fg->StunTimer += f.DeltaTime * (1+FP._0_75);
        else
          filter.fg->StunTimer += f.DeltaTime;
        // Drag is 0 when StunTimer is 1 and full when it is 2, so a fresh stun keeps its knockback
        // speed.
        dragMultiplier = FPMath.Lerp(0, dragMultiplier, filter.fg->StunTimer - 1);
        jumpInput = false;
        // When the stun ends after 1.75 timer units, all rotation axes are frozen again and the
        // get-up sequence starts at phase 1.
        if (filter.fg->StunTimer > (1+FP._0_75)) {
          filter.b->RotationFreeze = RotationFreezeFlags.Y | RotationFreezeFlags.X | RotationFreezeFlags.Z;
          filter.fg->Stunned = false;
          filter.fg->StunTimer = 0;
          filter.fg->GettingUp = 1;
        }
      }

      // Sliding halves drag, which lets slides carry speed.
      if (filter.fg->Sliding)
        dragMultiplier *=  FP._0_50;
      
      // The get-up has two phases of 0.5 seconds each, and StunTimer is reused as the phase clock.
      // Phase 2 is checked before phase 1, so moving from 1 to 2 does not also finish phase 2 in
      // the same tick.
      if (filter.fg->GettingUp > 0) {
        filter.fg->StunTimer += f.DeltaTime;
        if (filter.fg->StunTimer > FP._0_50) {
          // Ending phase 2 snaps the character upright, clears torque and spin, and refreezes
          // rotation.
          if (filter.fg->GettingUp == 2) {
            filter.fg->GettingUp = 0;
            if (!filter.fg->Stunned) {
              FPVector3 rot = filter.t->Forward;
              rot.Y = 0;
              rot = rot.Normalized;
              filter.fg->Stunned = false;
              filter.fg->StunTimer = 0;
              filter.b->ClearTorque();
              filter.b->AngularVelocity = FPVector3.Zero;
              filter.t->Rotation = FPQuaternion.LookRotation(rot, FPVector3.Up, true);
              filter.b->RotationFreeze = RotationFreezeFlags.Y | RotationFreezeFlags.X | RotationFreezeFlags.Z;
            }
          }

          if (filter.fg->GettingUp == 1) {
            filter.fg->StunTimer = 0;
            filter.fg->GettingUp = 2;
          }
        }
      }
      
      // Horizontal velocity is scaled by 1 − Drag × dt × surface drag × dragMultiplier. For
      // example, Drag 6 at dt 1/60 with multipliers of 1 keeps 90% per tick. Vertical velocity is
      // untouched.
      FPVector2 velXZ = filter.b->Velocity.XZ * (1 - (filter.fg->Drag * f.DeltaTime * filter.fg->surfaceDragMultiplier * dragMultiplier));
      filter.b->Velocity.X = velXZ.X;
      filter.b->Velocity.Z = velXZ.Y;

      FP controlMultiplier = 1;
      // After a stun impact, HitTimer forces acceleration down to 0.2. The multiplier then eases
      // back toward the surface value through the lerp near the top of Update.
      if (filter.fg->HitTimer > 0)
        filter.fg->surfaceAccelerationMultiplier = FP._0_20;

      // SpeedMultiplier recovers by one unit per second, and control scales with its clamped
      // square. For example, 0.5 seconds after an emote zeroes it, control is 0.25.
      filter.fg->SpeedMultiplier += f.DeltaTime;
      FP speedMultiplier = FPMath.Clamp(filter.fg->SpeedMultiplier, FP._0, FP._1);
      controlMultiplier *= speedMultiplier * speedMultiplier;
      
      
      // Slide-dashing or an active taunt removes acceleration entirely, although the speed cap and
      // drag still apply.
      if (filter.fg->SlideDashing || filter.fg->TauntTimer > 0)
        controlMultiplier = 0;
      filter.fg->TauntTimer -= f.DeltaTime;
      // When the character is grounded or has been grounded recently, input is projected onto the
      // ground plane. CanDash is refreshed only while actually grounded, and a stunned character
      // keeps its CanDash value.
      if (filter.fg->Grounded || filter.fg->OldGrounded > 0) {
        if (filter.fg->Grounded) {
          if (surface.CanDash)
            filter.fg->CanDash = true;
          else if (!filter.fg->Stunned)
            filter.fg->CanDash = false;
        }
        // On flat ground, Right × Up gives world +Z, and the negated second cross product gives
        // world +X. So "right" × input Z plus "forward" × input X maps the input back to (X, 0,
        // Z).
        FPVector3 right = FPVector3.Cross(FPVector3.Right, filter.fg->groundNormal);
        FPVector3 forward = -FPVector3.Cross(right, filter.fg->groundNormal);
        FPVector3 dirMove = right * inputXZ.Z + forward * inputXZ.X;
        // The upward part of the slope direction is dropped and the downward part doubled, so
        // walking downhill stays close to the surface.
        if (dirMove.Y < 0) {
          dirMove.Y *= 2;
        } else {
          dirMove.Y = 0;
        }
        // A small constant downward nudge each grounded tick keeps contact with the ground.
        filter.b->Velocity.Y -= FP._0_05;
        filter.b->Velocity += dirMove * filter.fg->Acceleration * f.DeltaTime * filter.fg->surfaceAccelerationMultiplier * controlMultiplier;
      } else {
        // Airborne steering uses raw world axes, with the same acceleration factors.
        filter.b->Velocity.X += inputXZ.X * filter.fg->Acceleration * f.DeltaTime * filter.fg->surfaceAccelerationMultiplier * controlMultiplier;
        filter.b->Velocity.Z += inputXZ.Z * filter.fg->Acceleration * f.DeltaTime * filter.fg->surfaceAccelerationMultiplier * controlMultiplier;
      }

      // LimitSpeed must follow acceleration so the cap applies to this tick's result.
      LimitSpeed(ref filter);

      // On TEAM_ROCKET levels the jump input fires rockets, and jumping happens only on auto-jump
      // surfaces; there is no dash. Elsewhere the same input drives both jump and dash.
      if (currentLevel.type == LevelType.TEAM_ROCKET)
      {
        if (!surface.AutoJump && !forceSlide)
          HandleRocket(f, ref filter, jumpInput);
        HandleJump(f, ref filter, surface.AutoJump, forceSlide);
      }
      else
      {
        HandleJump(f, ref filter, jumpInput, forceSlide);
        HandleDash(f, ref filter, jumpInput, moveInput);
      }
      UpdateColliderState(f, ref filter);

      // Falling below FallResetPosition respawns unfinished characters on DEFAULT, TEAM_FOOTBALL
      // and TEAM_ROCKET levels and eliminates them on SURVIVE levels.
      if (filter.t->Position.Y < currentLevel.FallResetPosition)
      {
        if ((currentLevel.type == LevelType.DEFAULT || currentLevel.type == LevelType.TEAM_FOOTBALL|| currentLevel.type == LevelType.TEAM_ROCKET) && filter.fg->Finished <= 0)
          Spawn(f, filter.e, (int)filter.fg->Player, filter.fg->SpawnLocation);
        else if (currentLevel.type == LevelType.SURVIVE && filter.fg->Finished <= 0)
        {
          EliminatePlayer(f, filter.fg, filter.e);
        }
      }

      // Emotes run before the slide-dash helper, so an emote 13 this tick starts a dash that
      // HandleSlideDash already processes this tick.
      HandleEmotes(f, ref filter);
      HandleSlideDash(f, ref filter);
      // These flags are set by OnCollision3D's moving-block handling. Clearing them here limits
      // each carry and each per-axis correction to once per Update.
      filter.fg->MovingBlockCheck = 0;
      filter.fg->MovingBlockCollisionHack = 0;
    }

    /// <summary>
    /// Queues an emote only for the owning player. It is accepted only while emoteTimer is
    /// negative, and setting the timer to 4 blocks further requests for four seconds of game time.
    /// HandleEmotes validates and performs the emote.
    /// </summary>
    public void UseEmote(Frame f, EntityRef entity, PlayerRef player, int emoteID)
    {
      FallGirlFilter filter;
      if (fallGirlGetter.TryGet(f, entity, out filter)) {
        if (filter.fg->Player == player)
        {
          // Spawn sets emoteTimer to 4, so emotes are also refused for four seconds after each
          // spawn.
          if (filter.fg->emoteTimer < 0)
          {
            filter.fg->currentEmote = emoteID;
            filter.fg->emoteTimer = 4;
            f.Events.EmoteStateChanged(player, false);
          }
        }
      }
    }

    /// <summary>
    /// Applies the two hug roles: mode 1 for the character being held and mode 2 for the one
    /// holding. Both count down hugTimer, which DoHug sets to 2, and return to mode 0 when it goes
    /// negative.
    /// </summary>
    private void HandleHugging(Frame f, ref FallGirlFilter filter, ref FPVector2 moveInput)
    {
      // In mode 1, hugTarget is the hugger. The held character is placed 0.2 in front of the
      // hugger and 0.1 up, with zero velocity, facing the hugger. If the target no longer
      // resolves, only the timer runs.
      if (filter.fg->HugMode == 1)
      {
        filter.fg->hugTimer -= f.DeltaTime;
        FallGirlFilter targetFilter;
        if (fallGirlGetter.TryGet(f, filter.fg->hugTarget, out targetFilter))
        {
          filter.b->Velocity = FPVector3.Zero;
          filter.t->Position = targetFilter.t->Position + (targetFilter.t->Forward* FP._0_05 * 4)+ (FPVector3.Up * FP._0_10); 
          FPVector3 dir = targetFilter.t->Position - filter.t->Position;
          dir.Y = 0;
          filter.t->Rotation = FPQuaternion.LookRotation(dir, true);
        }
        if(filter.fg->hugTimer < 0)
          filter.fg->HugMode = 0;
      }
      
      // The hugger keeps 40% of its steering while holding.
      if (filter.fg->HugMode == 2)
      {
        filter.fg->hugTimer -= f.DeltaTime;
        moveInput = moveInput * (FP._0_10 * 4);
        if(filter.fg->hugTimer < 0)
          filter.fg->HugMode = 0;
      }
    }

    /// <summary>
    /// Counts down emoteTimer only after GameStart, then validates and executes any queued emote.
    /// </summary>
    private void HandleEmotes(Frame f, ref FallGirlFilter filter)
    {
      FP oldTimer = filter.fg->emoteTimer;
      if (f.Global->GameStart)
      {
        filter.fg->emoteTimer -= f.DeltaTime;
      }
      
      // Comparing with the old value makes the event fire only on the tick the timer crosses below
      // zero.
      if (filter.fg->emoteTimer < 0 && oldTimer >= 0)
      {
        f.Events.EmoteStateChanged(filter.fg->Player, true);   
      }
      
      // A queued emote must be in one of the player's four equipped slots and absent from
      // DisableEmotes. The character must also have IsPlayer set, which CreatePlayer clears when
      // ownership checks fail.
      if (filter.fg->currentEmote > 0)
      {
        RuntimePlayer player = f.GetRunTimePlayer(filter.fg->Player);
        bool hasEmote = false;
        for (int i = 0; i < 4; i++)
        {
          if (player.Emotes[i] == filter.fg->currentEmote)
            hasEmote = true;
        }
        bool allowedEmote = true;
        foreach (var emote in f.RuntimeConfig.DisableEmotes)
        {
          if(emote == filter.fg->currentEmote)
            allowedEmote = false;
        }

        if (hasEmote)
          hasEmote = allowedEmote;

        // IDs 8, 9 and 13 trigger hug, punch and slide dash. A punch from a character that was
        // grounded recently also zeroes SpeedMultiplier, which removes control until it recovers.
        if (hasEmote && filter.fg->IsPlayer)
        {
          if (filter.fg->currentEmote == 8)
          {
            DoHug(f, ref filter);
          }
          else if (filter.fg->currentEmote == 9)
          {
            if (filter.fg->OldGrounded > 0)
              filter.fg->SpeedMultiplier = 0;
            DoPunch(f, ref filter);
          }
          else if (filter.fg->currentEmote == 13)
          {
            DoSlideDash(f, ref filter);
          }
          // IDs 14 to 22 are taunts: speed drops to zero and the 4-second TauntTimer blocks
          // steering, turning and jumping.
          if (filter.fg->currentEmote >= 14 && filter.fg->currentEmote <= 22) {
            filter.fg->SpeedMultiplier = 0;
            filter.fg->TauntTimer = 4;
          }
          
          f.Events.PlayerEmote(filter.e, filter.fg->currentEmote);
        }

        // The request is cleared whether or not it passed validation, so a rejected emote is
        // simply dropped.
        filter.fg->currentEmote = 0;
      }
    }

    /// <summary>
    /// Removes an unfinished character from the round. It records its placement, adds it to both
    /// the Losers and Eliminated lists, and marks Finished 2 so OnReset destroys it. It also moves
    /// the collider to the player_disable layer. Already-finished characters are left alone.
    /// </summary>
    public static void EliminatePlayer(Frame f, FallGirl* fg, EntityRef e) {
      if (fg->Finished <= 0)
      {
        QList<PlayerRef> losers = f.ResolveList(f.Global->Losers);
        // Placement is the player count minus the losers so far. For example, with 10 players and
        // 3 earlier losers, this character places 7th.
        SetPlacement(f, fg, (byte)(f.Global->RoundPlayerCount - losers.Count));
        losers.Add(fg->Player);
                      
        QList<PlayerRef> eliminated = f.ResolveList(f.Global->Eliminated);
        eliminated.Add(fg->Player);
        // OnPlayerDataSet checks the Eliminated list, so an eliminated player is not recreated
        // when their data arrives again.
        fg->Finished = 2;
        f.Events.PlayerEliminated(fg->Player, f.Global->RoundNumber);
        PhysicsCollider3D* collider;
        if (f.Unsafe.TryGetPointer<PhysicsCollider3D>(e, out collider))
        {
          // Spawn puts the layer back to player.
          collider->Layer =Layers.GetLayerIndex("player_disable");
        }
      }
    }
    
    /// <summary>
    /// Stores or overwrites the placement, keyed by the player index truncated to a byte.
    /// </summary>
    public static void SetPlacement(Frame f, FallGirl* fg, byte place) {
      QDictionary<byte, byte> placement = f.ResolveDictionary(f.Global->Placement);
      byte key = (byte)fg->Player;
      if (placement.ContainsKey(key))
        placement[key] = place;
      else
        placement.Add(key,place);
      
    }

    /// <summary>
    /// On grid maps, picks a random starting column from the first five platforms and switches the
    /// bot to grid steering. A platform qualifies unless it is both falling and fake. Spawn calls
    /// this for every character, so on grid maps it replaces the AIType chosen earlier.
    /// </summary>
    private static void StartAIGridSearch(Frame f, FallGirl* fg)
    {
      if (!f.Global->HasGrid)
        return;
      QList<EntityRef> falling = f.ResolveList(f.Global->FallingPlatforms);
      List<int> items = new List<int>();
      for (int i = 0; i < 5; i++) {
        int index = i;
        FallingPlatform fallingPlatform = f.Get<FallingPlatform>(falling[index]);
        // The candidate list holds column indices 0 to 4, which are also the first-row tile
        // indices used by the grid routine.
        if (!fallingPlatform.IsFalling || !fallingPlatform.IsFake)
          items.Add(index);
      } 
      int targetIndex = FPMath.Clamp((int)(f.RNG->Next() * items.Count),0, items.Count - 1);
      fg->targetTileX = items[targetIndex];
      fg->targetTileY = 0;
      // This runs for human characters too, but AIType is only read when AIControl is set.
      fg->AIType = 1;
    }

    /// <summary>
    /// Steers across a five-wide tile grid one tile at a time. On arrival it picks the next tile
    /// with GetPossibleGridMoves, and it holds back before rows beyond HighestCell. Reaching row 9
    /// hands the bot over to waypoint steering.
    /// </summary>
    private void HandleAIMovementGrid(Frame f,ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput)
    {
      if (!filter.fg->Grounded && filter.fg->OldGrounded > 0 && f.RNG->Next()*100 > 70)
      {
        jumpInput = true;
      }
      int gridSize = 5;
      
      QList<EntityRef> fallingPlatforms = f.ResolveList(f.Global->FallingPlatforms);
      // The tile index is row × 5 + column. For example, column 2 in row 3 is platform 17.
      int tileIndex = FPMath.Clamp(filter.fg->targetTileY * gridSize + filter.fg->targetTileX, 0, fallingPlatforms.Count - 1);
      EntityRef platform = fallingPlatforms[tileIndex];
      FPVector3 delta = f.Get<Transform3D>(platform).Position + filter.fg->WaypointOffset.XOY - filter.t->Position;
      delta.Y = 0;
      // A tile counts as reached within 1 unit of its center plus the random WaypointOffset.
      if (delta.Magnitude < 1) {
        if (filter.fg->targetTileY == 9) {
          filter.fg->AIType = 0;
          return;
        }
        else {
          // Waiting ends once HighestCell has passed the current row or the timer has run out;
          // otherwise the timer keeps counting down.
          if (filter.fg->targetTileY < f.Global->HighestCell || filter.fg->WaitTimer < 0) {
            filter.fg->WaitTimer = -1;
            filter.fg->Waiting = false;
          }
          if (filter.fg->WaitTimer >= 0)
              filter.fg->WaitTimer -= f.DeltaTime;

          // A move is chosen every tick while the bot stands on its tile, but it only becomes the
          // target when WaitTimer is negative.
          List<int> moves = GetPossibleGridMoves(f, filter.fg);

          int indexM = FPMath.Clamp((int)(f.RNG->Next() * moves.Count), 0, moves.Count - 1);
          int moveIndex = moves[indexM];

          // This decodes the tile index back into column and row. For example, 22 gives column 2
          // and row 4.
          int moveX = moveIndex % gridSize;
          int moveY = moveIndex / gridSize;
          
          // Moving beyond HighestCell lowers difficulty to 0.1–0.35 so the bot creeps forward.
          // Otherwise difficulty is 0.5 to 1, because the clamp cuts off values above 1.
          if (moveY > f.Global->HighestCell)
          {
            filter.fg->Difficulty = FP._0_10 + f.RNG->Next() * FP._0_25;
          }
          else
          {
            filter.fg->Difficulty = FPMath.Clamp01(FP._0_50 + f.RNG->Next());
          }
          FP angle = f.RNG->Next() * FP.PiTimes2;
          filter.fg->WaypointOffset = new FPVector2(FPMath.Sin(angle), FPMath.Cos(angle)) * FP._0_50;
          
          // The first time a move would pass HighestCell, the bot starts a wait of 1 to 5 seconds
          // and keeps its current target.
          if (moveY > f.Global->HighestCell && !filter.fg->Waiting)
          {
            filter.fg->WaitTimer = 1 + f.RNG->Next() * 4;
            filter.fg->Waiting = true;
            return;
          }
          if(filter.fg->WaitTimer < 0)
          {
            filter.fg->targetTileX = moveX;
            filter.fg->targetTileY = moveY;
          }
        }
      }
      HandleAIMovement(f, ref filter, ref moveInput, ref jumpInput, delta, 1);
    }
    
    /// <summary>
    /// Wanders a cell grid stored in AstarGrid. Every 0.33 to 2 seconds it moves to a random
    /// neighbouring cell with a positive value, and it stands still within 0.5 units of the chosen
    /// cell center.
    /// </summary>
    private void HandleAIMovementAstar(Frame f,ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput)
    {
      if (filter.fg->Finished > 0)
        return;
      if (!filter.fg->Grounded && filter.fg->OldGrounded > 0 && f.RNG->Next()*100 > 70)
      {
        jumpInput = true;
      }
      FPVector3 delta;
      if (filter.fg->WaitTimer < 0) {
        MapConfig map = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);
        int gridWidth = map.gridWidth;
        int gridHeight = map.gridHeight;
        FP platformSize = 1 + FP._0_20;

        // Cells are 1.2 units wide and centered on the origin. For example, with gridWidth 10, x =
        // 1.3 gives 1.3 / 1.2 + 5 ≈ 6.08, which truncates to cell 6.
        int currentXGrid = FPMath.Clamp((int)(filter.t->Position.X / platformSize + gridWidth / 2), 0, gridWidth - 1);
        int currentYGrid = FPMath.Clamp((int)(filter.t->Position.Z / platformSize + gridHeight / 2), 0, gridHeight - 1);
        QList<int> grid = f.ResolveList(f.Global->AstarGrid);
        List<int> moveIndex = new List<int>();

        int maxIndex = grid.Count - 1;
        // Edge clamping can turn a neighbour into the current cell or duplicate another neighbour,
        // and such cells stay eligible.
        int index0 = FPMath.Clamp(currentYGrid * gridWidth + FPMath.Clamp(currentXGrid - 1, 0, gridWidth - 1), 0, maxIndex);
        int index1 = FPMath.Clamp(currentYGrid * gridWidth + FPMath.Clamp(currentXGrid + 1, 0, gridWidth - 1), 0, maxIndex);
        int index2 = FPMath.Clamp(FPMath.Clamp(currentYGrid + 1, 0, gridHeight - 1) * gridWidth + FPMath.Clamp(currentXGrid - 1, 0, gridWidth - 1), 0, maxIndex);
        int index3 = FPMath.Clamp(FPMath.Clamp(currentYGrid + 1, 0, gridHeight - 1) * gridWidth + currentXGrid, 0, maxIndex);
        int index4 = FPMath.Clamp(FPMath.Clamp(currentYGrid + 1, 0, gridHeight - 1) * gridWidth + FPMath.Clamp(currentXGrid + 1, 0, gridWidth - 1), 0, maxIndex);
        int index5 = FPMath.Clamp(FPMath.Clamp(currentYGrid - 1, 0, gridHeight - 1) * gridWidth + FPMath.Clamp(currentXGrid - 1, 0, gridWidth - 1), 0, maxIndex);
        int index6 = FPMath.Clamp(FPMath.Clamp(currentYGrid - 1, 0, gridHeight - 1) * gridWidth + currentXGrid, 0, maxIndex);
        int index7 = FPMath.Clamp(FPMath.Clamp(currentYGrid - 1, 0, gridHeight - 1) * gridWidth + FPMath.Clamp(currentXGrid + 1, 0, gridWidth - 1), 0, maxIndex);
        if (grid[index0] > 0)
          moveIndex.Add(index0);
        if (grid[index1] > 0)
          moveIndex.Add(index1);
        if (grid[index2] > 0)
          moveIndex.Add(index2);
        if (grid[index3] > 0)
          moveIndex.Add(index3);
        if (grid[index4] > 0)
          moveIndex.Add(index4);
        if (grid[index5] > 0)
          moveIndex.Add(index5);
        if (grid[index6] > 0)
          moveIndex.Add(index6);
        if (grid[index7] > 0)
          moveIndex.Add(index7);

        if (moveIndex.Count > 0) {
          // Rounding and then clamping keeps the pick inside the candidate list.
          int index = FPMath.Clamp(FPMath.RoundToInt(f.RNG->Next() * moveIndex.Count), 0, moveIndex.Count - 1);
          int moveX = moveIndex[index] % gridWidth;
          int moveY = moveIndex[index] / gridWidth;

          // Converts the chosen cell back to world XZ using the same half-grid offset, so
          // WaypointOffset here is an absolute position rather than an offset.
          filter.fg->WaypointOffset = new FPVector2(moveX - gridWidth / 2, moveY - gridHeight / 2) * platformSize;
        }

        // If no neighbour qualifies, the previous target is kept until the next re-roll.
        filter.fg->WaitTimer = FPMath.Lerp(FP._0_33, 2, f.RNG->Next());
      }
      else
        filter.fg->WaitTimer -= f.DeltaTime;
      // Delta is measured on the horizontal plane only.
      delta = filter.fg->WaypointOffset.XOY - filter.t->Position;
      delta.Y = 0;
      
      if (delta.Magnitude < FP._0_50)
        delta = FPVector3.Zero;
      HandleAIMovement(f, ref filter, ref moveInput, ref jumpInput, delta, 1);
    }

    /// <summary>
    /// Lists candidate next tiles for the grid routine, using a fixed layout of 5 columns by 10
    /// rows around the current target tile. It prefers the row ahead, then sideways moves, and
    /// falls back to straight ahead.
    /// </summary>
    public static List<int> GetPossibleGridMoves(Frame f, FallGirl* fg)
    {
      List<int> moveIndex = new List<int>();
      int gridSize = 5;
      int gridHeight = 10;
      
      int currentXGrid = fg->targetTileX;
      int currentYGrid = fg->targetTileY;
      
      // grid index
      int index = currentYGrid * gridSize + currentXGrid;
      // movement grid positions
      int index0 = currentYGrid * gridSize + FPMath.Clamp(currentXGrid - 1, 0, gridSize - 1);
      // Edge clamping can repeat tiles. For example, column 0 in row 3 gives index0 = 15 (the
      // current tile), index1 = 16, index4 = index6 = 20 and index7 = 21. Tile 20 can then be
      // added twice, which doubles its chance.
      int index1 = currentYGrid * gridSize + FPMath.Clamp(currentXGrid + 1, 0, gridSize - 1);
      int index4 = FPMath.Clamp(currentYGrid + 1, 0, gridHeight - 1) * gridSize + FPMath.Clamp(currentXGrid - 1, 0, gridSize - 1);
      int index6 = FPMath.Clamp(currentYGrid + 1, 0, gridHeight - 1) * gridSize + currentXGrid;
      int index7 = FPMath.Clamp(currentYGrid + 1, 0, gridHeight - 1) * gridSize + FPMath.Clamp(currentXGrid + 1, 0, gridSize - 1);
      
      // get platforms
      QList<EntityRef> fallingPlatforms = f.ResolveList(f.Global->FallingPlatforms);
      FallingPlatform fall0 = f.Get<FallingPlatform>(fallingPlatforms[index0]);
      FallingPlatform fall1 = f.Get<FallingPlatform>(fallingPlatforms[index1]);
      FallingPlatform fall4 = f.Get<FallingPlatform>(fallingPlatforms[index4]);
      FallingPlatform fall6 = f.Get<FallingPlatform>(fallingPlatforms[index6]);
      FallingPlatform fall7 = f.Get<FallingPlatform>(fallingPlatforms[index7]);
      
      // check if grid platforms are falling and it's not the current platform
      if(!fall4.IsFalling || (!fall4.IsFake && index4 != index))
        moveIndex.Add(index4);
      if(!fall6.IsFalling || (!fall6.IsFake && index6 != index))
        moveIndex.Add(index6);
      if(!fall7.IsFalling || (!fall7.IsFake && index7 != index))
        moveIndex.Add(index7);
      
      // no move north, try east or west
      if (moveIndex.Count == 0) {
        if(!fall0.IsFalling || (!fall0.IsFake && index0 != index))
          moveIndex.Add(index0);
        if(!fall1.IsFalling || (!fall1.IsFake && index1 != index))
          moveIndex.Add(index1);
      }

      // emergency, just add north platform
      if (moveIndex.Count == 0)
        moveIndex.Add(index6);

      return moveIndex;
    }
    
    /// <summary>
    /// Drives football bots toward the ball with the aim of pushing it at the opposing goal. Every
    /// few seconds it re-rolls a small aim offset and a difficulty of 0.15 to 1, then either runs
    /// at the ball or circles behind it first.
    /// </summary>
    private void HandleAIMovementFootball(Frame f,ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput)
    {
      // The search compares squared distances, so a ball more than 100 units away is never chosen.
      FP closestDistance = 10000;
      Transform3D* ball = null;
      Transform3D* goal = null;
      filter.fg->WaitTimer -= f.DeltaTime;
      if (filter.fg->WaitTimer < 0) {
        filter.fg->WaitTimer = f.RNG->Next() * 4;
        filter.fg->WaypointOffset = new FPVector2(f.RNG->Next() * FP._0_50, f.RNG->Next() * FP._0_50);
        filter.fg->Difficulty = FPMath.Clamp01(FP._0_05 * 3 + f.RNG->Next());
      }
    
      // The goal used is the last one iterated whose TeamID differs from the bot's team.
      foreach (var (e, g) in f.Unsafe.GetComponentBlockIterator<FootballGoal>()) {
        Transform3D* goalTransform;
        EntityRef other = e;
        FootballGoal* goalComp = g;
        if (f.Unsafe.TryGetPointer<Transform3D>(other, out goalTransform)
            && goalComp->TeamID != filter.fg->TeamID) {
          goal = goalTransform;
        }
      }

      foreach (var (e, ballComp) in f.Unsafe.GetComponentBlockIterator<Football>()) {
        EntityRef other = e;
        Transform3D* ballTransform;
        if (f.Unsafe.TryGetPointer<Transform3D>(other, out ballTransform)) {
          FP dist = FPVector3.DistanceSquared(filter.t->Position, ballTransform->Position);
          if (dist < closestDistance){
            ball = ballTransform;
            closestDistance = dist;
          }
        }
      } 
      
      // Without a ball or an opposing goal the bot gives no input this tick.
      if (ball == null || goal == null)
        return;
      // angleCheck is positive when the bot, the ball and the goal line up with the ball in
      // between. In that case the bot runs straight at the ball plus its offset.
      FPVector3 normal =  goal->Position - ball->Position;
      FPVector3 hitPoint = ball->Position - filter.t->Position;
      FP angleCheck = FPVector3.Dot(hitPoint, normal);
      
      
      FPVector3 destination = ball->Position + filter.fg->WaypointOffset.XOY - filter.t->Position;
      destination.Y = 0;
      bool closeToTarget = false;
      // Squared distance under 8 means the ball is within about 2.83 units; this switches the jump
      // timing to the close-range pattern.
      if (hitPoint.SqrMagnitude < 2*2*2) {
          closeToTarget = true;
      }
      // Only the Y component is cleared here, so the destination computed before the branch is
      // kept.
      if (angleCheck > FP._0_10) {
        destination.Y = 0;
      } else {
        // p1 is one unit behind the ball on the side away from the goal, the position from which a
        // push goes goalward.
        FPVector3 p1 = ball->Position - normal.Normalized;
        FPVector3 targetDir = p1 - filter.t->Position;
        targetDir.Y = 0;
        targetDir = targetDir.Normalized;
        // If the straight path to p1 would pass within 2 units of the ball, the bot aims past the
        // ball: it adds half a unit of sideways push away from the ball's center at the point
        // where the path enters that circle.
        if (IntersectRaySphere(filter.t->Position.XZ + filter.fg->WaypointOffset, targetDir.XZ, ball->Position.XZ, 2, out FP _, out FPVector2 rcpoint) > 0) {
          FPVector3 delta = rcpoint.XOY - ball->Position;
          delta.Y = 0;
          // targetDir is unit length, so this gives a direction, not a distance, as
          // HandleFootballMovement only uses the normalized result.
          destination = targetDir + delta.Normalized*FP._0_50;
        } else {
          destination = p1-filter.t->Position;
          destination.Y = 0;
        }
      }

      HandleFootballMovement(f, ref filter, ref moveInput, ref jumpInput, destination, 1, closeToTarget);
    }
    
    /// <summary>
    /// Sets football steering and jumps. Jumps come in short bursts near the ball and rarely far
    /// from it, and speed follows difficulty except in the air or on steep ground.
    /// </summary>
    private void HandleFootballMovement(Frame f, ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput, FPVector3 delta, FP speedMultiplier, bool closeToTarget)
    {
      FallGirl* fg = filter.fg;
      FP deltaTime = f.DeltaTime;
      fg->AISequenceTimer += deltaTime;
      fg->RandomJumpTimer -= deltaTime;
            
      // Near the ball, half of re-rolls give a quick follow-up press after 0.1–0.35 s and the rest
      // wait 1–3 s. Far away, a quarter are quick and the rest wait 4–9 s.
      if (fg->RandomJumpTimer < 0) {
        jumpInput = true;
        if (closeToTarget) {
          if (f.RNG->Next()*100 > 50)
            fg->RandomJumpTimer = FP._0_10 + f.RNG->Next()*FP._0_25;
          else
            fg->RandomJumpTimer = 1 + f.RNG->Next()*2;
        }
        else {
          if (f.RNG->Next()*100 > 75)
            fg->RandomJumpTimer = FP._0_10 + f.RNG->Next()*FP._0_25;
          else
            fg->RandomJumpTimer = 4 + f.RNG->Next()*5;
        }
      }
      
      // In the air, or on ground with normal.Y under 0.9, full input is used regardless of
      // difficulty.
      FP newSpeed = fg->Difficulty * speedMultiplier;
      if (!fg->Grounded || fg->groundNormal.Y < 1- FP._0_10)
        newSpeed = 1;
      moveInput = delta.XZ.Normalized * newSpeed;
    }
    
    /// <summary>
    /// Intersects a ray from p along d with a circle and returns 1 on a hit, writing the entry
    /// distance t and point q. The formula assumes d has unit length. For example, p (0,0), d
    /// (1,0), circle (5,0) with radius 2 gives b = −5, c = 21 and a discriminant of 4, so t = 3 and
    /// q = (3,0).
    /// </summary>
    int IntersectRaySphere(FPVector2 p, FPVector2 d, FPVector2 circlePos, FP radius, out FP t, out FPVector2 q)
    {
      FPVector2 m = p - circlePos;
      FP b = FPVector2.Dot(m, d);
      FP c = FPVector2.Dot(m, m) - (radius*radius);
      t = 0;
      q = FPVector2.Zero;
      // A start outside the circle while pointing away from it can never hit.
      if (c > 0 && b > 0)
        return 0;
      FP discr = b * b - c;
      if (discr < 0)
        return 0;
		  
      // A ray starting inside the circle gets t clamped to 0, so q is the start point.
      t = -b - FPMath.Sqrt(discr);
      if (t < 0) t = FP._0;
      q = p + t * d;
      return 1;
    }
    
    /// <summary>
    /// Rocket-level bot logic, using targetTileX as its mode: 0 follows waypoints, 1 heads for a
    /// capture area, and 2 or 3 close on an enemy. PowerUpTimer spaces out decisions. A jump input
    /// here fires a rocket, because Update routes jumps to HandleRocket on these levels.
    /// </summary>
    private void HandleAIMovementRocket(Frame f, ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput) {
      bool enemyNearby = false;
      bool friendlyNearby = false;
      FP rayLength = 50;
      filter.fg->PowerUpTimer -= f.DeltaTime;
      // Capture areas not held by the bot's team are approached when within their BotRadius. The
      // bot stops steering at 2 units from the center.
      if (filter.fg->PowerUpTimer < 0 || filter.fg->targetTileX == 1)
      {
        foreach (var (e, ca) in f.Unsafe.GetComponentBlockIterator<CaptureArea>())
        {
          EntityRef other = e;
          CaptureArea* cap = ca;
          Transform3D* t;
          // The friendlyNearby flag is set for any capture area in range, and it prevents the mode
          // from falling back to 0 below.
          if (filter.fg->TeamID != cap->CurrentTeamID && f.Unsafe.TryGetPointer(other, out t))
          {
            FP dist = FPVector2.DistanceSquared(filter.t->Position.XZ,t->Position.XZ);
            FP radius = cap->BotRadius * cap->BotRadius;
            if (dist < radius)
            {
              friendlyNearby = true;
              FPVector3 delta = t->Position - filter.t->Position;
              // Distances are squared, so this stops at 2 units.
              if (dist > 2*2)
                moveInput = delta.XZ.Normalized;
              if (filter.fg->PowerUpTimer < 0) {
                filter.fg->targetTileX = 1;
                filter.fg->PowerUpTimer = f.RNG->Next()*1;
              }
            }
          }
        }
      }
      // rayLength is compared against squared distances, so the scan radius is about 7.07 units.
      if (filter.fg->PowerUpTimer < 0 || filter.fg->targetTileX >= 1)
      {
        bool friendlyThere = false;
        foreach (var (e, fg) in f.Unsafe.GetComponentBlockIterator<FallGirl>())
        {
          EntityRef other = e;
          FallGirl* oFG = fg;
          Transform3D* t;
          if (filter.fg->TeamID == oFG->TeamID && !oFG->Stunned && f.Unsafe.TryGetPointer<Transform3D>(other, out t)) {
            // A teammate within range and inside the forward cone (dot above 0.4) sets
            // friendlyThere, which blocks firing.
            if (FPVector2.DistanceSquared(filter.t->Position.XZ,t->Position.XZ) < rayLength)
            {
              FPVector3 rayDir = filter.t->Forward;
              if (FPVector2.Dot(rayDir.XZ, (t->Position.XZ - filter.t->Position.XZ).Normalized) > FP._0_10*4)
              {
                friendlyThere = true;
              }
            }
          } 
          // friendlyThere builds up as the loop runs, so it only blocks enemies visited after that
          // teammate.
          if (filter.fg->TeamID != oFG->TeamID && !oFG->Stunned && f.Unsafe.TryGetPointer<Transform3D>(other, out t)) {
            FP dist  = FPVector2.DistanceSquared(filter.t->Position.XZ,t->Position.XZ);
            if (dist < rayLength && !friendlyThere)
            {
              enemyNearby = true;
              FPVector3 delta = t->Position - filter.t->Position;
              if (dist > 3)
              {
                // Mode 2 creeps toward the enemy at 0.05 input, and mode 3 at 0.33. Both stop
                // approaching within about 1.73 units (squared distance 3).
                if (filter.fg->targetTileX == 2)
                  moveInput = delta.XZ.Normalized * FP._0_05;
                else
                  moveInput = delta.XZ.Normalized * FP._0_33;
              }
              if (filter.fg->PowerUpTimer < 0)
              {
                filter.fg->targetTileX = FPMath.RoundToInt(FPMath.Lerp(2, 3, f.RNG->Next()));
                filter.fg->PowerUpTimer = FP._0_50 + f.RNG->Next()*FP._0_50;
              }
            }
          }
        }

        // The bot fires once PowerUpTimer drops under 0.5, which gives a short delay after
        // choosing an enemy.
        if (enemyNearby && !friendlyThere && filter.fg->PowerUpTimer < FP._0_50)
          jumpInput = true;
        
        if (enemyNearby && friendlyThere)
          filter.fg->targetTileX = 0;
      }

      // Once the timer has run out and nothing is nearby, the bot returns to waypoint following.
      if (filter.fg->PowerUpTimer < 0 && !enemyNearby && !friendlyNearby)
        filter.fg->targetTileX = 0;
      
      if (filter.fg->targetTileX == 0) {
        HandleAIMovementWaypoint(f, ref filter, ref moveInput, ref jumpInput);
      }
    }

    /// <summary>
    /// Follows the map's AI waypoint sequence. It walks to each point, performs that point's
    /// actions once inside its radius, then advances. It does nothing while SequenceIndex is
    /// negative, which is the value OnReset and CreatePlayer leave.
    /// </summary>
    private void HandleAIMovementWaypoint(Frame f,ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput)
    {
      if (filter.fg->SequenceIndex < 0)
        return;
      filter.fg->WaitTimer -= f.DeltaTime;
      if (filter.fg->WaitTimer > 0)
        return;
      
      filter.fg->StuckTimer += f.DeltaTime;
      
      // Every 2 seconds the bot checks its movement. Moving less than about 0.45 units (squared
      // 0.2) steps it back one waypoint, never below 0, and restarts that waypoint's actions.
      if (filter.fg->StuckTimer > 2)
      {
        if ((filter.t->Position - filter.fg->StuckPosition).SqrMagnitude < FP._0_20)
        {
          // The upper clamp bound equals the value itself, so this only stops the index going
          // negative.
          filter.fg->WaypointIndex = FPMath.Clamp(filter.fg->WaypointIndex - 1, 0, filter.fg->WaypointIndex);
          filter.fg->CurrentAction = 0;
          filter.fg->WaypointOffset = FPVector2.Zero;
        }

        filter.fg->StuckTimer = 0;
        filter.fg->StuckPosition = filter.t->Position;
      }

      MapConfig map = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);
      AIDataSequence sequence = map.AIData[filter.fg->SequenceIndex];
      int index = FPMath.Clamp(filter.fg->WaypointIndex, 0, sequence.dataPoints.Count - 1);
      AIDataPoint waypoint = sequence.dataPoints[index];
      
      FPVector3 delta = FPVector3.Zero;
      // A waypoint with a Parent is stored relative to a dynamic obstacle, so it moves and rotates
      // with that obstacle's transform.
      if (waypoint.Parent >= 0)
      {
        QDictionary<int, EntityRef> dynamicObstacles = f.ResolveDictionary(f.Global->DynamicObstacles);
        EntityRef entity = dynamicObstacles[waypoint.Parent];
        Transform3D* t;
        if (f.Unsafe.TryGetPointer<Transform3D>(entity, out t))
        {
          delta = t->Position + t->Rotation * waypoint.Position - filter.t->Position;
        }
      }
      else
        delta = waypoint.Position - filter.t->Position;
      delta.Y = 0;

      // Actions run in order. Action 0 presses jump, but only once grounded, otherwise the bot
      // waits. Action 1 releases jump. Any other value leaves CurrentAction unchanged.
      int currentAction = FPMath.Clamp(filter.fg->CurrentAction, 0, waypoint.Actions.Count - 1);
      if (delta.SqrMagnitude < waypoint.Radius * waypoint.Radius) {
        if (filter.fg->CurrentAction < waypoint.Actions.Count) {
          int action = waypoint.Actions[currentAction];
          // Each action takes one tick and returns without steering, so the bot stands for that
          // tick.
          if (action == 0 && filter.fg->Grounded) {
            jumpInput = true;
            filter.fg->CurrentAction++;
            return;
          }

          // Action 1 returns without steering as well.
          if (action == 1){
            jumpInput = false;
            filter.fg->CurrentAction++;
            return;
          }
        } else {
          // Past the last waypoint, the index keeps growing while the clamp keeps reading the
          // final point.
          filter.fg->WaypointIndex++;
          filter.fg->CurrentAction = 0;
          int waypointIndex = FPMath.Clamp(filter.fg->WaypointIndex, 0, sequence.dataPoints.Count - 1);
          AIDataPoint waypoint2 = sequence.dataPoints[waypointIndex];
          FP angle = f.RNG->Next() * FP.PiTimes2;
          filter.fg->WaypointOffset = new FPVector2(FPMath.Sin(angle), FPMath.Cos(angle)) * waypoint2.Radius * waypoint2.TargetRadiusMultiplier;
          return;

        }
      } else {
        // The random offset is added only when steering toward the point, not in the radius test,
        // so arrival is measured against the unshifted waypoint.
        delta += filter.fg->WaypointOffset.XOY;
        HandleAIMovement(f, ref filter, ref moveInput, ref jumpInput, delta, waypoint.SpeedMultiplier);
      }
    }
    
    /// <summary>
    /// Dodges line obstacles, each treated as a 40-unit segment along its right axis. The bot takes
    /// a position near the closest segment within 1.5 units, and jumps when one is within 0.5 units
    /// and it is not already jumping.
    /// </summary>
    private void HandleAIMovementLaser(Frame f,ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput) {
      FPVector2 p = filter.t->Position.XZ;
      FP minlength = FP.UseableMax;
      FP stayAwayRadius = 1 + FP._0_50;
      FP jumpRadius = FP._0_50; 
      bool laserSeen = false;
      foreach (var (e, mo) in f.Unsafe.GetComponentBlockIterator<MovingObstacle>()) {
        EntityRef other = e;
        Transform3D* t;
        if (f.Unsafe.TryGetPointer<Transform3D>(other, out t)) {
          FPVector2 closestPoint = FPVector2.Zero;
          // The closest point on the segment is returned through closestPoint, and its distance is
          // the value tested below.
          FP distance = MathHelpers.FindDistanceToSegment(p, t->Position.XZ + t->Right.XZ * 20, t->Position.XZ - t->Right.XZ * 20, out closestPoint);
          // A segment counts only when the obstacle's forward axis points back toward the bot. The
          // target is the closest point shifted 0.25 against that forward axis.
          if (FPVector2.Dot(closestPoint - p, t->Forward.XZ) < 0 &&  distance < minlength && distance < stayAwayRadius && !filter.fg->Jumping)
          {
            filter.fg->WaypointOffset = closestPoint - t->Forward.XZ * FP._0_25;
            minlength = distance;
            laserSeen = true;
          }
          
          // Jumping is allowed only while not already jumping, so a single press is issued.
          if (distance < jumpRadius && !filter.fg->Jumping)
            jumpInput = true;
            
        }
      }

      // With no threat, the bot picks a random point in [−2, 3) on each axis every 2 to 3 seconds.
      if (!laserSeen) {
        filter.fg->WaitTimer -= f.DeltaTime;
        if (filter.fg->WaitTimer < 0)
        {
          filter.fg->WaypointOffset = new FPVector2(f.RNG->Next()*5-2, f.RNG->Next()*5-2);
          filter.fg->WaitTimer = FPMath.Lerp(2, 3, f.RNG->Next());
        }
      }
      // Beyond 5 units from the origin, the bot heads back toward the origin. Within about 0.71
      // units of its target (squared 0.5) it stops.
      FPVector2 delta = filter.fg->WaypointOffset - p;
      if (p.SqrMagnitude > 5*5)
        delta = -p;
      if (delta.SqrMagnitude < FP._0_50)
        delta = FPVector2.Zero;
      HandleAIMovement(f, ref filter, ref moveInput, ref jumpInput, delta.XOY, FP._0_50);
    }
    
    /// <summary>
    /// Handles block obstacles the same way. The target is the nearest AIBlock within 5 units in
    /// the +Z direction, and the bot jumps within 1 unit when the block allows it. Waypoint offsets
    /// and the wander fallback match the laser routine.
    /// </summary>
    private void HandleAIMovementBlock(Frame f,ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput) {
      FPVector2 p = filter.t->Position.XZ;
      FP blockDistance = FP.UseableMax;
      FP blockChecking = 5;
      FP blockRange = 1;
      bool blockSeen = false;
      foreach (var (e, aiBlock) in f.Unsafe.GetComponentBlockIterator<AIBlock>()) {
        EntityRef other = e;
        AIBlock* block = aiBlock;
        Transform3D* t;
        if (f.Unsafe.TryGetPointer<Transform3D>(other, out t)) {
          FPVector2 hitPos = t->Position.XZ;
          FP distance = FPVector2.Distance(p, hitPos);
          // FPVector2.Up is the world +Z axis here, so only blocks ahead in +Z are targeted.
          if (FPVector2.Dot(hitPos - p, FPVector2.Up) > 0 &&  distance < blockDistance && distance < blockChecking)
          {
            filter.fg->WaypointOffset = hitPos - t->Forward.XZ * FP._0_25;
            blockDistance = distance;
            blockSeen = true;
          }
          
          // A Dash block allows a second press while already jumping, which HandleDash turns into
          // a dash.
          if (distance < blockRange && block->Jump && (!filter.fg->Jumping || block->Dash))
            jumpInput = true;
        }
      }

      if (!blockSeen) {
        filter.fg->WaitTimer -= f.DeltaTime;
        if (filter.fg->WaitTimer < 0)
        {
          filter.fg->WaypointOffset = new FPVector2(f.RNG->Next()*5-2, f.RNG->Next()*5-2);
          filter.fg->WaitTimer = FPMath.Lerp(2, 3, f.RNG->Next());
        }
      }
      FPVector2 delta = filter.fg->WaypointOffset - p;
      if (p.SqrMagnitude > 5*5)
        delta = -p;
      if (delta.SqrMagnitude < FP._0_50)
        delta = FPVector2.Zero;
      HandleAIMovement(f, ref filter, ref moveInput, ref jumpInput, delta.XOY, FP._0_50);
    }
    
    /// <summary>
    /// Shared final step for most bot routines: it counts the random jump timer, issues random
    /// jumps, and converts the target delta into a steering vector scaled by difficulty.
    /// </summary>
    private void HandleAIMovement(Frame f,ref FallGirlFilter filter, ref FPVector2 moveInput, ref bool jumpInput, FPVector3 delta, FP speedMultiplier)
    {
      FallGirl* fg = filter.fg;
      FP deltaTime = f.DeltaTime;
      fg->AISequenceTimer += deltaTime;
            
      // Types 4 and above, including rocket bots using waypoints, never count down, so they get no
      // random jumps.
      if (fg->AIType < 4)
        fg->RandomJumpTimer -= deltaTime;
      
      if (fg->RandomJumpTimer < 0) {
        jumpInput = true;
        // One re-roll in five is a quick 0.1–0.35 s follow-up press, which can become a dash; the
        // rest wait 8 to 28 seconds.
        if (f.RNG->Next()*100 > 80)
          fg->RandomJumpTimer = FP._0_10 + f.RNG->Next()*FP._0_25;
        else
          fg->RandomJumpTimer = 8 + f.RNG->Next()*20;
      }
      
      // In the air, or on ground with normal.Y under 0.9, speed is forced to full input regardless
      // of difficulty.
      FP newSpeed = fg->Difficulty * speedMultiplier;
      if (!fg->Grounded || fg->groundNormal.Y < 1- FP._0_10)
        newSpeed = 1;
      moveInput = delta.XZ.Normalized * newSpeed;
    }

    /// <summary>
    /// Starts a 0.5-second slide dash. Vertical speed is cut to a quarter, and the forward impulse
    /// of 4 × JumpImpulse is applied only when the character has been grounded recently.
    /// HandleSlideDash ends the dash, and OnCollision3D knocks down characters it runs into.
    /// </summary>
    private void DoSlideDash(Frame f, ref FallGirlFilter filter)
    {
      FPVector3 vel = filter.b->Velocity;
      vel.Y *= FP._0_25;
      filter.b->Velocity = vel;
      filter.fg->SlideDashing = true;
      filter.fg->SlideDashTimer = FP._0_50;
      // In the air, the dash state is set without the forward push.
      if (filter.fg->OldGrounded > 0)
        filter.b->AddLinearImpulse(filter.t->Forward * filter.fg->JumpImpulse * 4);
    }
    
    /// <summary>
    /// Punches characters inside a 0.25-radius sphere 0.25 units ahead. Every other character found
    /// there is stunned and knocked back, so a single punch can hit several.
    /// </summary>
    private void DoPunch(Frame f, ref FallGirlFilter filter)
    {
      int layerMask = Layers.GetLayerMask("player");
      FPVector3 center = filter.t->Position + filter.t->Forward * FP._0_25;
      Physics3D.HitCollection3D hits = f.Physics3D.OverlapShape(center, FPQuaternion.Identity, Shape3D.CreateSphere(FP._0_25), layerMask, QueryOptions.HitDynamics);
      FallGirlFilter otherFallGirl = default;

      // The overlap can also report the puncher, which the pointer comparison skips.
      for (int i = 0; i < hits.Count; i++) {
        if (fallGirlGetter.TryGet(f, hits[i].Entity, out otherFallGirl)) {
          if (otherFallGirl.fg != filter.fg){
            FP knockBackForce = FP._0_10 * 5;
            SetStun(f, hits[i].Entity, otherFallGirl.fg, otherFallGirl.b);
            FPVector3 delta = (*otherFallGirl.t).Position - filter.t->Position;
            delta.Y = 0;
            delta = delta.Normalized;
            FP randomAngle = f.RNG->Next()*FP.PiTimes2;
            
            // Velocity is halved, its component along the push direction is removed and vertical
            // speed is zeroed. This makes the knockback impulse the same regardless of the
            // target's prior motion.
            otherFallGirl.b->Velocity *= FP._0_50;
            FP dotVel =  FPVector3.Dot(otherFallGirl.b->Velocity, delta);
            otherFallGirl.b->Velocity -= delta * dotVel;
            otherFallGirl.b->Velocity.Y = 0;
            // The impulse works out to 0.75 along the push direction and 2 upward. It is applied
            // at a randomly rotated off-center point so the stunned body spins.
            otherFallGirl.b->AddLinearImpulse((delta.Normalized *(1+FP._0_50) + FPVector3.Up*4) * knockBackForce , new FPVector3(FPMath.Sin(randomAngle)*FP._0_05, FP._0_33, FPMath.Cos(randomAngle)*FP._0_05));
            f.Events.PlayerHit(otherFallGirl.fg->Player, otherFallGirl.t->Position, delta.Normalized);
          }
        }
      }
    }
    
    /// <summary>
    /// Starts a two-second hug with the first non-stunned character in front. The target enters
    /// mode 1, held in place, and this character enters mode 2, slowed. Only one partner is taken
    /// because the loop returns after it.
    /// </summary>
    private void DoHug(Frame f, ref FallGirlFilter filter)
    {
      int layerMask = Layers.GetLayerMask("player");
      FPVector3 center = filter.t->Position + filter.t->Forward * FP._0_25;
      Physics3D.HitCollection3D hits = f.Physics3D.OverlapShape(center, FPQuaternion.Identity, Shape3D.CreateSphere(FP._0_25), layerMask, QueryOptions.HitDynamics);
      FallGirlFilter otherFallGirl = default;

      for (int i = 0; i < hits.Count; i++) {
        if (fallGirlGetter.TryGet(f, hits[i].Entity, out otherFallGirl)) {
          // Stunned characters are skipped, so a stun cannot be interrupted by a hug.
          if (otherFallGirl.fg != filter.fg && !otherFallGirl.fg->Stunned){
            otherFallGirl.b->Velocity = FPVector3.Zero;
            otherFallGirl.fg->HugMode = 1;
            otherFallGirl.fg->hugTarget = filter.e;
            otherFallGirl.fg->hugTimer = 2;
            f.Events.PlayerEmote(otherFallGirl.e, -1);
            
            filter.fg->HugMode = 2;
            filter.fg->hugTimer = 2;
            filter.fg->hugTarget = otherFallGirl.e;
            return;
          }
        }
      }
    }
    
    /// <summary>
    /// Fires a rocket on jump input, with a 3-second cooldown tracked in JetpackingTimer.
    /// </summary>
    private void HandleRocket(Frame f, ref FallGirlFilter filter, bool jumpInput) {
      filter.fg->JetpackingTimer -= f.DeltaTime;
      if (jumpInput && filter.fg->JetpackingTimer < 0) {
        // The rocket prototype is looked up by a fixed asset GUID.
        EntityPrototype rocket = f.FindAsset<EntityPrototype>(new AssetGuid(3308498265680779534L));
        EntityRef missile = f.Create(rocket);
        Transform3D* t;
        if (f.Unsafe.TryGetPointer<Transform3D>(missile, out t)) {
          t->Position = filter.t->Position + filter.t->Forward * FP._0_50 + filter.t->Up * FP._0_10+ filter.t->Right * FP._0_10;
          t->Rotation = FPQuaternion.LookRotation(filter.t->Forward);
          PhysicsBody3D* body;
          if (f.Unsafe.TryGetPointer<PhysicsBody3D>(missile, out body))
          {
            // The rocket spawns just ahead and slightly up and right of the shooter, moving
            // forward at 8 with 3.75 of upward speed.
            body->Velocity = filter.t->Forward * 8 + FPVector3.Up * (3 +(FP._0_75));
          }
        }
        f.Events.RocketFired(filter.e);
        filter.fg->JetpackingTimer = 3;
      }   
    }
    
    /// <summary>
    /// Applies a jump when allowed. A normal jump needs recent ground contact, an expired
    /// 0.5-second cooldown, and either no slide or a slide lasting over 0.5 seconds. forceJump
    /// skips those checks, but an active taunt still blocks both kinds.
    /// </summary>
    private void HandleJump(Frame f, ref FallGirlFilter filter, bool jumpInput, bool forceJump = false) {
      filter.fg->JumpTimer -= f.DeltaTime;
      // The OldGrounded check lets the character jump for a short time after leaving an edge.
      if (forceJump || (jumpInput && (filter.fg->Grounded || filter.fg->OldGrounded > 0) && filter.fg->JumpTimer < 0 && (!filter.fg->Sliding || filter.fg->SlideTime > FP._0_50))) {
        if (filter.fg->TauntTimer < 0)
        {
          filter.fg->Jumping = true;
          filter.fg->JumpTimer = FP._0_50;
          filter.fg->OldGrounded = 0;
          SurfaceDef surface = f.FindAsset<SurfaceDef>(filter.fg->currentSurface);
          FP strength = 1 * surface.jumpMultiplier;
          if (filter.fg->Sliding) {
            filter.fg->SlideTime = 0;
            strength *= FP._0_75;
          } 
        
          if (filter.fg->HugMode == 2)
            strength *= FP._0_75;
        
          // Vertical velocity is cleared first, so jump height does not depend on the current fall
          // speed.
          filter.b->Velocity.Y = 0;
          // The jump direction is three quarters straight up and one quarter along the ground
          // normal. Strength is the surface's jumpMultiplier, cut to 75% each for sliding and for
          // hugging.
          filter.b->AddLinearImpulse(FPVector3.Lerp(FPVector3.Up, filter.fg->groundNormal, FP._0_25) * filter.fg->JumpImpulse * strength);
          f.Events.PlayerJump(filter.fg->Player, filter.t->Position);
        }
      }
    }
  
    /// <summary>
    /// Turns a mid-air jump press into a dash. DashPower recharges at a third of a unit per second,
    /// up to 1, and the dash impulse scales with its square, so dashing again quickly is weaker.
    /// </summary>
    private void HandleDash(Frame f, ref FallGirlFilter filter, bool jumpInput, FPVector2 moveInput) {
      filter.fg->DashPower = FPMath.Clamp01(filter.fg->DashPower + f.DeltaTime * FP._0_33);
      // A jump press starts with JumpTimer at 0.5, so the dash needs at least 0.1 seconds after
      // takeoff. A jump that starts this tick cannot dash on the same tick.
      if (jumpInput && filter.fg->Jumping && !filter.fg->Grounded && filter.fg->JumpTimer < FP._0_50-FP._0_10 && !filter.fg->Stunned) {
        if (moveInput != default && filter.fg->CanDash && filter.fg->HugMode == 0 && filter.fg->TauntTimer < 0) {
          filter.fg->CanDash = false;
          SurfaceDef surface = f.FindAsset<SurfaceDef>(filter.fg->currentSurface);
          // The surface multipliers snap to their targets instead of easing, and the dash puts the
          // character into sliding state.
          filter.fg->surfaceSpeedMultiplier =  surface.speedMultiplier;
          filter.fg->surfaceDragMultiplier = surface.dragMultiplier;
          filter.fg->surfaceAccelerationMultiplier = surface.accelerationMultiplier;
          filter.fg->Sliding = true;
          filter.fg->RecoverDash = false;
          FPVector3 vel = filter.b->Velocity;
          vel.Y *= 0;
          filter.b->Velocity = vel;
          // Horizontal impulse is input × JumpImpulse × 1.5 × DashPower² × DashMultiplier, with
          // upward JumpImpulse / 3. For example, dashing at half power gives a quarter of the full
          // horizontal push.
          filter.b->AddLinearImpulse(moveInput.XOY * filter.fg->JumpImpulse * (1+FP._0_50) * (filter.fg->DashPower*filter.fg->DashPower) * surface.DashMultiplier + FPVector3.Up * filter.fg->JumpImpulse * FP._0_33);
          filter.fg->DashPower = 0;
          f.Events.PlayerDash(filter.fg->Player, filter.t->Position);
        }
      }
    }

    /// <summary>
    /// Runs the slide dash started by DoSlideDash. It caps upward speed at 1, stops the character
    /// at walls it would otherwise pass through at dash speed, and clears horizontal velocity when
    /// the 0.5-second timer runs out.
    /// </summary>
    private void HandleSlideDash(Frame f, ref FallGirlFilter filter)
    {
      filter.fg->SlideDashTimer -=  f.DeltaTime;
      if (filter.fg->SlideDashing){
        // Capping upward speed at 1 keeps the dash close to the ground.
        if (filter.b->Velocity.Y > 1)
          filter.b->Velocity.Y = 1;
        FPVector3 plusX = filter.b->Velocity;
        plusX.Y = 0;
        FP rayOffset = FP._0_01 * 18;
        FP mag = FPMath.Clamp(plusX.Magnitude, rayOffset * 2, 100);
        // The wall check only runs above MaxSpeed. Speed is clamped to at least 0.36, twice the
        // 0.18 ray offset.
        if (mag > filter.fg->MaxSpeed)
        {
          int layerMask = Layers.GetLayerMask(new string[] {"Default", "dynamic", "kinematic", "dynamic_ignore_static"});
        
          FPVector3 normalPlusX = plusX.Normalized;
          // The ray starts 0.18 behind the character and covers this tick's travel plus 0.36, so a
          // contact right ahead is not missed.
          Physics3D.Hit3D? hit = f.Physics3D.Raycast(filter.t->Position - normalPlusX * rayOffset, normalPlusX, mag * f.DeltaTime + rayOffset * 2, layerMask, QueryOptions.HitStatics | QueryOptions.HitKinematics | QueryOptions.HitDynamics);

          if (hit.HasValue) {
            if (hit != null) {
              // The character is placed 0.18 before the hit point and loses all horizontal
              // velocity, keeping only vertical motion.
              FPVector3 newPos = hit.Value.Point - normalPlusX * rayOffset;
              
              
              filter.b->Velocity = filter.b->Velocity - plusX;
              filter.t->Position = newPos;
            }
          }
        }
      }
      // When the dash ends, horizontal velocity is cleared so the dash speed does not carry on.
      if (filter.fg->SlideDashTimer < 0 && filter.fg->SlideDashing) {
        filter.fg->SlideDashing = false;
        filter.b->Velocity = new FPVector3(0, filter.b->Velocity.Y, 0);
      }
    }
    
    private void UpdateColliderState(Frame f, ref FallGirlFilter filter) {
    }
    
    /// <summary>
    /// Caps horizontal speed and fall speed. The horizontal cap is MaxSpeed × surface speed ×
    /// MaxSpeedMultiplier, raised while sliding or slide-dashing, blended while stunned and scaled
    /// by the SpeedMultiplier ramp squared. For example, MaxSpeed 6 while sliding with
    /// SpeedMultiplier 0.5 gives 6 × 1.75 × 0.25 = 2.625.
    /// </summary>
    private void LimitSpeed(ref FallGirlFilter filter) {
      FP speedXZ = filter.b->Velocity.XZ.Magnitude;
      FP speed = filter.fg->MaxSpeed * filter.fg->surfaceSpeedMultiplier * filter.fg->MaxSpeedMultiplier;
      // The cap is computed before the decay, so a boost still counts fully this tick. It then
      // moves 10% of the way back toward 1 per tick.
      filter.fg->MaxSpeedMultiplier = FPMath.Lerp(filter.fg->MaxSpeedMultiplier, 1, FP._0_10);

      // Fall speed is limited to 7.
      if (filter.b->Velocity.Y < -7)
        filter.b->Velocity.Y = -7;

      if (filter.fg->Sliding)
        speed *= 1 + FP._0_75;
      
      if (filter.fg->SlideDashing)
        speed *= 1 + FP._0_33;

      // At the start of a stun the cap is 5, moving to the normal cap as StunTimer reaches 1.
      if (filter.fg->Stunned)
        speed = FPMath.Lerp(5, speed, filter.fg->StunTimer);
      
      // Only the horizontal magnitude is scaled, so the direction of travel is kept.
      FP amount = FPMath.Clamp(filter.fg->SpeedMultiplier, FP._0, FP._1);
      speed *= amount * amount;
      
      if (speedXZ > speed) {
        FPVector2 limitedVel = filter.b->Velocity.XZ.Normalized * speed;
        filter.b->Velocity.X = limitedVel.X;
        filter.b->Velocity.Z = limitedVel.Y;
      }
    }

    /// <summary>
    /// Emote IDs 1, 2, 10, 11 and 12 are always allowed; any other ID must appear in the owned
    /// list.
    /// </summary>
    public static bool HasEmote(int emoteID, List<int> ownedEmotes)
    {
      if (emoteID == 1 || emoteID == 2 || emoteID == 10 || emoteID == 11 || emoteID == 12)
        return true;

      return ownedEmotes.Contains(emoteID);
    }
    
    /// <summary>
    /// Builds the text that the owned-content check hashes. It takes every third skin and every
    /// second emote and interleaves them with loop indices or spacer text, then adds a fixed
    /// suffix. For example, skins SKIN3, SKIN5, SKIN7, SKIN9 contribute "SKIN30SKIN9 ", and emotes
    /// 4, 6, 8 contribute "40" then "8" and three spaces.
    /// </summary>
    public static string GetRewardID(List<string> skins, List<int> emotes)
    {
      string rewardID = "rewardID";
      // The i % 2 test decides between the index and a space, so it depends on the position, not
      // on the content.
      for (int i = 0; i < skins.Count; i+= 3) {
        rewardID += skins[i];
        if (i % 2 == 0)
          rewardID += i;
        else rewardID += " ";
      }
      // The emote loop uses the same scheme, with i % 3 choosing between the index and three
      // spaces.
      for (int i = 0; i < emotes.Count; i+= 2) {
        rewardID += emotes[i];
        if (i % 3 == 0)
          rewardID += i;
        else rewardID += "   ";
       
      }
      // Any change to the order, the stepping or the suffix changes every resulting hash, and
      // stored RewardID values would no longer match.
      return rewardID + "REWARD_SALT_PLACEHOLDER";
    }

    /// <summary>
    /// Turns the reward text into a 20-byte SHA-1 digest. The input length times 867 is added
    /// before the text and the length times 554 after it. The bytes are encoded as UTF-8 and every
    /// seventh byte, starting at index 0, is bit-reversed before hashing. For example, a
    /// 2-character input becomes "1734" + input + "1108".
    /// </summary>
    public static byte[] CompressString(string input)
    {
      int len = input.Length;
      
      // The length-based prefix and suffix are written as decimal text, so they add characters
      // rather than raw bytes.
      string saltedInput = (len * 867).ToString() + input + (len * 554).ToString();
      byte[] compressed = Encoding.UTF8.GetBytes(saltedInput);
      // Only positions 0, 7, 14 and so on are altered; the others are hashed unchanged.
      for (int i = 0; i < compressed.Length; i+= 7)
        compressed[i] = Compress(compressed[i]);

      // The SHA-1 digest is 20 bytes, which CreatePlayer turns into a 28-character Base64 string.
      return new SHA1Managed().ComputeHash(compressed);
    }

    /// <summary>
    /// Reverses the bit order of a byte, despite its name. The mask walks from 128 down to 1, and
    /// each step shifts the result right and sets its top bit when the masked bit is set. For
    /// example, 0x01 becomes 0x80 and 0xC0 becomes 0x03.
    /// </summary>
    public static byte Compress(byte inByte)
    {
      byte bitHere = (byte)0;
      for (byte b = (byte)128; Convert.ToInt32(b) > 0; b >>= 1)
      {
        // Shifting before setting means the first bit tested (bit 7) finishes in bit 0 after seven
        // more shifts.
        bitHere >>= 1;
        if ((inByte & b) != (byte)0)
          bitHere |= (byte)128;
      }
      return bitHere;
    }
    
    /// <summary>
    /// Creates and spawns the character entity for a newly joined player. It increments the game
    /// and round counts and assigns a team. For human players it checks equipped skin and emotes,
    /// and the reported RewardID, against owned content. Bots are set up for their map type.
    /// </summary>
    public static void CreatePlayer(Frame f, PlayerRef player) {
      RuntimePlayer runtimePlayer = f.GetRunTimePlayer((int)player);
      EntityPrototype prototypeAsset = f.FindAsset<EntityPrototype>(runtimePlayer.Prefab.Id);
      EntityRef entityRef = f.Create(prototypeAsset);
      // Both counts rise before the team is assigned and before Spawn, so this player's parity and
      // spawn slot already include them.
      f.Global->GamePlayerCount += 1;
      f.Global->RoundPlayerCount += 1;
      MapConfig map = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);
      int loc = map.StartLocation;
      
      FallGirl* fg;
      if (f.Unsafe.TryGetPointer(entityRef, out fg)) {
        fg->IsPlayer = true;
       
        // IsPlayer starts true and is cleared for humans who fail any check. HandleEmotes then
        // ignores that character's emotes; bots skip the check and keep IsPlayer.
        if (!runtimePlayer.IsBot)
        {
          List<string> skins = new List<string>();
          List<int> emotes = new List<int>();
          for (int i = 0; i < runtimePlayer.SkinCount; i++)
          {
            string tocheck = "SKIN";
            int val = runtimePlayer.OwnedSkins[i];
            tocheck += val.ToString();
            skins.Add(tocheck);
          }

          // Owned skins are compared as "SKIN" plus the number, and SKIN1 and SKIN2 are accepted
          // without ownership.
          bool hasSkin = skins.Contains(runtimePlayer.SkinID) || runtimePlayer.SkinID == "SKIN1" || runtimePlayer.SkinID == "SKIN2";
          
          
          for (int i = 0; i < runtimePlayer.EmoteCount; i++)
          {
            int val = runtimePlayer.OwnedEmotes[i];
            emotes.Add(val);
          }

          // All four equipped slots must pass HasEmote; a single unowned emote fails the check.
          bool hasEmote = HasEmote(runtimePlayer.Emotes[0], emotes) && HasEmote(runtimePlayer.Emotes[1], emotes) && HasEmote(runtimePlayer.Emotes[2], emotes) && HasEmote(runtimePlayer.Emotes[3], emotes);
          
          string rewardID = Convert.ToBase64String(CompressString(GetRewardID(skins, emotes)));
          
          // The RewardID must equal the Base64 of the hash built from the same owned skins and
          // emotes, so the owned lists and the reported ID have to agree.
          if (!hasSkin || !hasEmote || rewardID != runtimePlayer.RewardID)
            fg->IsPlayer = false;
        }
        
        fg->Player = player;
        fg->SpawnLocation = map.StartLocation;
        fg->currentSurface = map.defaultSurface.Id;
        fg->groundNormal = FPVector3.Up;
        if (runtimePlayer.IsBot) {
          fg->SequenceIndex = -1;
          fg->AIControl = true;
          fg->Difficulty = FPMath.Lerp(f.RuntimeConfig.MinBotDifficulty, f.RuntimeConfig.MaxBotDifficulty, f.RNG->Next());
          fg->StuckPosition = FPVector3.One * 1000;
          fg->RandomJumpTimer = 5 + f.RNG->Next() * 10;
          fg->BotTriggerIndex = -1;
          fg->WaitTimer = FP._0_10 + f.RNG->Next() * FP._0_75;
          fg->AITriggerTimer = f.RNG->Next() * FP._0_50;
          if (map.type == LevelType.TEAM_FOOTBALL)
            fg->AIType = 2;
          else if (map.type == LevelType.TEAM_ROCKET)
            fg->AIType = 5;
          else if (map.HasAstarGrid)
            fg->AIType = 3;
          else
            fg->AIType = 0;

          if (map.OverrideAIType >= 0)
            fg->AIType = map.OverrideAIType;
        }

        // Players with a backbone user ID use that team's parity. Otherwise the running round
        // count decides, as in OnReset.
        if (runtimePlayer.BackboneUserId > 0)
          fg->TeamID = (runtimePlayer.BackboneTeamId) % 2;
        else
          fg->TeamID = f.Global->RoundPlayerCount % 2;
        if (fg->TeamID == 0)
          f.Global->TeamACount++;
        else if (fg->TeamID == 1)
          f.Global->TeamBCount++;
        
      }
      // Spawning with random false chooses a deterministic cell from SpawnOffset plus
      // RoundPlayerCount.
      Spawn(f, entityRef, (int)player, loc, false);
    }

    /// <summary>
    /// Creates a character when a player's data arrives, unless one already exists for that player
    /// or the player was eliminated earlier, so repeated data does not create duplicates.
    /// </summary>
    public void OnPlayerDataSet(Frame f, PlayerRef player) {
      var fallGirls = f.Filter<FallGirl>();
      while (fallGirls.Next(out EntityRef e, out FallGirl fallGirl)) {
        if (fallGirl.Player == player) return;
      }

      // check if the player was eliminated last run
      QList<PlayerRef> eliminated = f.ResolveList(f.Global->Eliminated);
      for (int i = 0; i < eliminated.Count; i++)
      {
        if (eliminated[i] == player)
          return;
      }
      CreatePlayer(f, player);
    }

    /// <summary>
    /// Places a character and resets its per-life state. Team levels with custom spawns cycle
    /// through that team's points, other levels with custom spawns cycle through all of them, and
    /// otherwise the character is placed on a cell grid over a static collider. The body, layer,
    /// cached trigger layers, timers and AI progress are then reset.
    /// </summary>
    public static void Spawn(Frame f, EntityRef e, int player, int spawnLocation, bool random = true) {
      MapConfig map = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);
      FPVector3 spawnPosition = FPVector3.Zero;
      if (map.UseCustomSpawn) {
        // Team levels cycle through their own team's spawn points using that team's count; the
        // count already includes this character when CreatePlayer or OnReset called first.
        if (map.type == LevelType.TEAM_FOOTBALL || map.type == LevelType.TEAM_ROCKET) {
          FallGirl* fallgirl;
          if (f.Unsafe.TryGetPointer<FallGirl>(e, out fallgirl))
          {
            // Matching points are copied into the front of a new array, and length counts how many
            // were copied.
            CustomSpawn[] spawns = new CustomSpawn[map.CustomSpawns.Length];
            int length = 0;
            for (int i = 0; i < map.CustomSpawns.Length; i++) {
              if (map.CustomSpawns[i].TeamID == fallgirl->TeamID) {
                spawns[length] = map.CustomSpawns[i];
                length++;
              }
            }

            int spawnIndex = 0;
            // With no point for the team, an error is logged and length becomes 1, so index 0 is
            // used.
            if (length == 0)
            {
              Log.Error("team spawn count 0");
              length = 1;
            }
            // For example, with SpawnOffset 0, three team-0 points and TeamACount 4, the character
            // takes point 1.
            if (fallgirl->TeamID == 0)
              spawnIndex = FPMath.Clamp(((f.Global->SpawnOffset + f.Global->TeamACount)) % length,0, length -1);
            else
              spawnIndex = FPMath.Clamp(((f.Global->SpawnOffset + f.Global->TeamBCount)) % length,0, length -1);
          
            Transform3D* t;
            if (f.Unsafe.TryGetPointer<Transform3D>(e, out t)) {
              t->Position = spawns[spawnIndex].Position;
              spawnPosition = t->Position;
              t->Rotation = FPQuaternion.LookRotation(spawns[spawnIndex].Direction);
            }
          }
        }
        else
        {
          // Without teams, the character takes point (SpawnOffset + RoundPlayerCount) modulo the
          // number of custom spawns.
          int customSpawn = FPMath.Clamp(((f.Global->SpawnOffset + f.Global->RoundPlayerCount)) % map.CustomSpawns.Length,0, map.CustomSpawns.Length-1);
          
          Transform3D* t;
          if (f.Unsafe.TryGetPointer<Transform3D>(e, out t)) {
            t->Position = map.CustomSpawns[customSpawn].Position;
            spawnPosition = t->Position;
            t->Rotation = FPQuaternion.LookRotation(map.CustomSpawns[customSpawn].Direction);
          }
        }
      } else {
        // An out-of-range location is logged, then clamped to a valid static collider.
        if (spawnLocation < 0 || spawnLocation >= f.Map.StaticColliders3D.Length) {
          Log.Error("spawn location error");
        }
        spawnLocation = FPMath.Clamp(spawnLocation, 0, f.Map.StaticColliders3D.Length - 1);
        MapStaticCollider3D platformData = f.Map.StaticColliders3D[spawnLocation];
        // The collider's box is split into cells of spawnSize. For example, extents of 4 by 2 with
        // spawnSize 1 give an 8 × 4 grid of 32 cells. A zero count is logged and raised to 1.
        int xCount = (int)(platformData.BoxExtents.X * 2 / map.spawnSize);
        int zCount = (int)(platformData.BoxExtents.Z * 2 / map.spawnSize);
        if (xCount == 0)
        {
          Log.Error("xCount 0");
          xCount = 1;
        }

        if (zCount == 0)
        {
          Log.Error("zCount 0");
          zCount = 1;
        }
        int count = xCount * zCount;
        int spawnIndexx = (int)(f.RNG->Next() * count);
        // In deterministic mode the slot cycles within 32 cells, or within 16 or 8 in rounds 2 and
        // 3, before the modulo by the cell count.
        if(!random)
        {
          int targetSpawn = 32;
          if (f.Global->RoundNumber == 2)
            targetSpawn = 16;
          else if (f.Global->RoundNumber == 3)
            targetSpawn = 8;
          spawnIndexx = (f.Global->SpawnOffset + f.Global->RoundPlayerCount)%targetSpawn;
        }


        // The slot is decoded row by row. For example, cell 13 on an 8-wide grid is x 5, z 1.
        int index = spawnIndexx % count;
        int x = index % xCount;
        int z = index / xCount;
        Transform3D* t;
        if (f.Unsafe.TryGetPointer<Transform3D>(e, out t)) {
          // Cells are laid out from one corner of the box along the collider's rotated X and Z
          // axes, named up and left here. Each character stands at a cell center.
          FPVector3 left = platformData.Rotation * new FPVector3(0, 0, 1);
          FPVector3 up = platformData.Rotation * new FPVector3(1, 0, 0);
          FPVector3 dir = platformData.BoxExtents;
          // Noise moves the point by up to a sixth of spawnSize on each axis, so characters in the
          // same cell do not overlap exactly.
          FPVector3 noisePos = new FPVector3(f.RNG->Next() - FP._0_50, 0, f.RNG->Next() - FP._0_50) * map.spawnSize / 3;
          FP upMultiplier = x * map.spawnSize + map.spawnSize*FP._0_50;
          FP leftMultiplier = z * map.spawnSize + map.spawnSize*FP._0_50;
          t->Position = platformData.Position - up * dir.X + left * dir.Z + up * upMultiplier - left * leftMultiplier + noisePos;
          spawnPosition = t->Position;
          t->Rotation = platformData.Rotation;
        }
      }

      // Velocity is cleared and sleeping is disabled so the body reacts at once after teleporting.
      PhysicsBody3D* body;
      if (f.Unsafe.TryGetPointer<PhysicsBody3D>(e, out body)) {
        body->Velocity = default;
        body->IsAwakenedByKinematics = true;
        body->AllowSleeping = false;
      }
      // Restores the player layer that EliminatePlayer replaced with player_disable.
      PhysicsCollider3D* collider;
      if (f.Unsafe.TryGetPointer<PhysicsCollider3D>(e, out collider))
      {
        collider->Layer =Layers.GetLayerIndex("player");
      }
      FallGirl* fg;
      if (f.Unsafe.TryGetPointer<FallGirl>(e, out fg)) {
        f.Events.PlayerSpawn(fg->Player, spawnPosition);
        // Layer indices are cached on the component for trigger checks that compare against them.
        fg->checkpointIndex = (int)Layers.GetLayerIndex("checkpoint");
        fg->goalIndex = (int)Layers.GetLayerIndex("goal");
        fg->jumpTriggerIndex = (int)Layers.GetLayerIndex("jump_trigger");
        fg->stopTriggerIndex = (int)Layers.GetLayerIndex("stop_trigger");
        fg->dashTriggerIndex = (int)Layers.GetLayerIndex("dash_trigger");
        // Sets the four-second emote lockout, clears the reset state and restarts waypoint
        // progress. It also refills DashPower and resets the slide and speed multipliers.
        fg->emoteTimer = 4;
        fg->Reset = false;
        fg->ResetTimer = 0;
        fg->currentSurface = map.defaultSurface.Id;
        fg->CurrentAction = 0;
        fg->WaypointIndex = 0;
        fg->DashPower = 1;
        fg->SlideControlMultiplier = 1;
        fg->MaxSpeedMultiplier = 1;
        // This runs for every spawn, so on grid maps the character's AIType becomes 1.
        StartAIGridSearch(f, fg);
      }
    }

    /// <summary>
    /// Adjusts each character contact before the physics solver handles it. Static mesh contacts
    /// get custom wall and floor handling, surface stuns and hexagon marking. Contacts with other
    /// entities handle hugs, slide-dash hits, dynamic surface stuns, ground carrying and
    /// moving-block resolution. Setting IgnoreCollision hands the contact entirely to this code.
    /// </summary>
    unsafe public void OnCollision3D(Frame frame, CollisionInfo3D info) {
      if (fallGirlGetter.TryGet(frame, info.Entity, out FallGirlFilter filter)) {
        FPVector3 normal = info.ContactNormal;
        FP penetration = info.Penetration;
        // Mesh contacts are handled here; every other contact goes to the branch below.
        if (info.IsMeshCollision) {
          
          // ignore collision while ignore timer > 0
          if (filter.fg->IgnoreCollision > 0) {
            // Ignoring the contact lets the character pass through mesh geometry for the ticks set
            // by the counter.
            info.IgnoreCollision = true;
            return;
          }
        
          // set surface type when touching floor
          AssetRef surfaceType = info.StaticData.Asset;
          // Without a surface asset, surfaceDef stays null, and the surface-dependent steps below
          // are skipped.
          bool hasSurface = surfaceType != null;
          SurfaceDef surfaceDef = hasSurface ? frame.FindAsset<SurfaceDef>(surfaceType.Id) : null;
          if (hasSurface) {
            FP angle = FPVector3.Angle(normal, FPVector3.Up);
            // Auto-jump surfaces report contacts with slopes of 50 degrees or less.
            if (surfaceDef != null && (surfaceDef.AutoJump && angle <= 50)){
              frame.Events.StaticSurfaceAutoJump(info.StaticData.ColliderId);
            }
            // A stun needs a steep enough contact, and horizontal speed along the contact normal
            // of at least the surface's threshold. It also needs an expired HitTimer, and either
            // no current stun or one older than 1 second.
            if (surfaceDef != null && surfaceDef.StunOnContact && angle >= surfaceDef.StunAngleLimit) {
              FPVector3 hitDir = normal;
              hitDir.Y = 0;
              if (FPMath.Abs(FPVector3.Dot(filter.b->Velocity, hitDir)) >= surfaceDef.StunImpactThreshold) {
                if (!filter.fg->Stunned || filter.fg->StunTimer > 1) {
                  // HitTimer gives a 0.5-second cooldown, so repeated contacts with the same wall
                  // do not stack impacts.
                  if (filter.fg->HitTimer < 0) {
                    if (!surfaceDef.ImpactOnContact)
                      SetStun(frame, info.Entity, filter.fg, filter.b);
                    filter.fg->HitTimer = FP._0_50;

                    FP randomForceMultiplier = 1;
                    FPVector3 vel = filter.b->Velocity;
                    vel.X *= FP._0_20;
                    vel.Z *= FP._0_20;
                    filter.b->Velocity = vel;
                    
                    FP randomAngle = frame.RNG->Next()*FP.PiTimes2;
                    // Horizontal velocity is cut to 20% first, so the knockback replaces the
                    // incoming speed. The impulse is StunImpactMultiplier along the contact normal
                    // plus half that upward, applied off-center for spin.
                    filter.b->AddLinearImpulse((hitDir.Normalized * surfaceDef.StunImpactMultiplier + FPVector3.Up * surfaceDef.StunImpactMultiplier* FP._0_50) * randomForceMultiplier, new FPVector3(FPMath.Sin(randomAngle)*FP._0_05, FP._0_10, FPMath.Cos(randomAngle)*FP._0_05));
                    frame.Events.PlayerHit(filter.fg->Player, filter.t->Position, hitDir.Normalized);
                    frame.Events.StaticSurfaceHit(info.StaticData.ColliderId);
                  }
                }
              }
            }
          }

          // if hit wall, dont go past wall
          if (penetration < FP._0_05*3 && !filter.fg->Stunned && filter.fg->GettingUp <= 0) {
            // Half a tick of gravity is taken off before projection and added back afterwards, so
            // projecting against floors does not cancel gravity. When MeshCollisions is already
            // positive, the velocity is used unchanged, so gravity is removed and restored only
            // once.
            FPVector3 vel = filter.b->Velocity - frame.SimulationConfig.Physics.Gravity * frame.DeltaTime * FP._0_50;
            if (filter.fg->MeshCollisions > 0)
              vel = filter.b->Velocity;
            
            
            // The line at 0.2 below the character's position (top + 0.15) separates wall triangles
            // above from floor triangles below. Steep triangles below the line are ignored.
            FP top = filter.t->Position.Y - (FP._0_25 + FP._0_10);
            bool hit = false;
            FP bestPenetration = 0;
            while (info.MeshTriangleCollisions.Next(out CollisionInfo3D.TriangleCollisionInfo meshInfo)) {
              FPVector3 normal1 = meshInfo.ContactNormal;
              FP angle = FPVector3.Angle(normal1, FPVector3.Up);
              FPVector3 triAvg = meshInfo.ContactPoints.Average;
              
              // For steep triangles above the line, any velocity into the wall is removed, so the
              // character slides along it instead of stopping.
              if (triAvg.Y >= top + FP._0_05*3 && angle >= 50) {
                if (meshInfo.Penetration > bestPenetration)
                  bestPenetration = meshInfo.Penetration;
                FP velDot1 = FPVector3.Dot(vel, normal1);
                if (velDot1 < 0) {
                  hit = true;
                  vel -= velDot1 * normal1;
                }
              }
              // Shallow triangles below the line count as ground and set groundNormal.
              if (triAvg.Y < top +  FP._0_05*3) {
                if (angle < 50) {
                  if (meshInfo.Penetration > bestPenetration)
                    bestPenetration = meshInfo.Penetration;
                  filter.fg->Grounded = true;
                  filter.fg->groundNormal = normal1;
                  // When not sliding, the inward part is removed only from vertical speed, which
                  // keeps full horizontal speed on slopes. When sliding, it is removed along the
                  // normal, so the character follows the slope.
                  if (!filter.fg->Sliding) {
                    FP velDot1 = FPVector3.Dot(vel, normal1);
                    if (velDot1 < 0) {
                      hit = true;
                      if (!filter.fg->Sliding)
                        vel -= velDot1 * FPVector3.Up;
                    }
                  }
                  else {
                    FP velDot1 = FPVector3.Dot(vel, normal1);
                    if (velDot1 < 0) {
                      hit = true;
                      vel -= velDot1 * normal1;
                    }
                  }
                }
              }
            }

            // The push-out is the deepest penetration minus 0.02, clamped between 0 and 1. The
            // 0.02 overlap keeps the contact alive next tick. For example, 0.1 of penetration
            // moves the character 0.08.
            FPVector3 tempNormal = normal * FPMath.Clamp(bestPenetration, 0, FPMath.Clamp(bestPenetration - FP._0_02, 0, 1));
            // After blocking or recent ground contact, the correction is applied directly and the
            // solver's response is skipped.
            if (hit || filter.fg->OldGrounded > 0) {
              filter.t->Position += tempNormal;
              filter.fg->CorrectionTotal += tempNormal;
              info.IgnoreCollision = true;
            } else if (filter.fg->OldGrounded <= 0) {
              FPVector3 knockback = filter.t->Position - info.ContactPoints.Average;
              knockback.Y = 0;
              filter.b->AddForce(knockback.Normalized * 30);
            }

            // The gravity half-step removed earlier is added back only on the first counted mesh
            // collision.
            if (filter.fg->MeshCollisions > 0)
              filter.b->Velocity = vel;
            else
              filter.b->Velocity = vel + frame.SimulationConfig.Physics.Gravity * frame.DeltaTime * FP._0_50;
            // The surface changes only when a floor triangle was found, so touching a wall does
            // not change the current surface.
            if (filter.fg->Grounded && surfaceDef != null)
              filter.fg->currentSurface = surfaceType.Id;
            filter.fg->MeshCollisions++;
          } else if (FPVector3.Angle(normal, FPVector3.Up) < 50) {
            filter.fg->Grounded = true;
            filter.fg->groundNormal = normal;
            if (surfaceDef != null)
              filter.fg->currentSurface = surfaceType.Id;
          }

          // A grounded character on the hexagon layer marks that hexagon. A success starts a
          // 0.2-second cooldown.
          if (frame.Global->HasHexagons  && filter.fg->HexaTimer < 0 && filter.fg->Grounded && info.StaticData.Layer == Layers.GetLayerIndex("hexagon"))
          {
            if (HexagonSystem.SetHexagon(frame, info.StaticData.ColliderId)) {
              filter.fg->HexaTimer = FP._0_20;
            }
          }
        } else {
          
          // handle collision when player is hugging
          if (filter.fg->HugMode > 0 && info.Other == filter.fg->hugTarget)
          {
            // Hug partners pass through each other, so the pinned position does not push them
            // apart.
            info.IgnoreCollision = true;
            return;
          }
          
          // sliding player collisions
          if (filter.fg->SlideDashing)
          {
            // A slide-dashing character passes through other characters and stuns any that are not
            // already stunned. No other handling runs for that contact.
            FallGirlFilter otherFallGirl = default;
            if (fallGirlGetter.TryGet(frame, info.Other, out otherFallGirl)) {
              info.IgnoreCollision = true;
              if (!otherFallGirl.fg->Stunned){
                FP knockBackForce = FP._0_10 * 5;
                SetStun(frame, otherFallGirl.e, otherFallGirl.fg, otherFallGirl.b);
                FPVector3 delta = (*otherFallGirl.t).Position - filter.t->Position;
                delta.Y = 0;
                delta = delta.Normalized;
                FP randomAngle = frame.RNG->Next()*FP.PiTimes2;
                
                otherFallGirl.b->Velocity *= FP._0_50;
                FP dotVel =  FPVector3.Dot(otherFallGirl.b->Velocity, delta);
                otherFallGirl.b->Velocity -= delta * dotVel;
                otherFallGirl.b->Velocity.Y = 0;
                // The impulse works out to 0.025 along the push direction and 3.5 upward, so the
                // victim is launched mostly upward.
                otherFallGirl.b->AddLinearImpulse((delta.Normalized *FP._0_05 + FPVector3.Up*7) * knockBackForce , new FPVector3(FPMath.Sin(randomAngle)*FP._0_05, FP._0_33, FPMath.Cos(randomAngle)*FP._0_05));
                frame.Events.PlayerHit(otherFallGirl.fg->Player, otherFallGirl.t->Position, delta.Normalized);
              }
              return;
            }
          }

          // Moving dynamic surfaces stun without a HitTimer cooldown. Impact speed adds both
          // bodies' speeds along the hit direction, so a fast obstacle can stun a character
          // standing still.
          if (frame.Unsafe.TryGetPointer<DynamicSurface>(info.Other, out DynamicSurface* dynamicSurface)) {
            SurfaceDef surfaceDef = frame.FindAsset<SurfaceDef>(dynamicSurface->Surface);
            FP angle = FPVector3.Angle(normal, FPVector3.Up);
            if (surfaceDef != null && surfaceDef.StunOnContact && angle >= surfaceDef.StunAngleLimit) {
              FPVector3 hitDir = normal;
              hitDir.Y = 0;
              if (frame.Unsafe.TryGetPointer<PhysicsBody3D>(info.Other, out PhysicsBody3D* dBody) &&
                  frame.Unsafe.TryGetPointer<Transform3D>(info.Other, out Transform3D* dTransform)) {
                // CenterNormal surfaces push away from the obstacle's center instead of along the
                // contact normal.
                if (surfaceDef.NormalType == SurfaceNormalType.CenterNormal) {
                  hitDir = filter.t->Position - dTransform->Position;
                }

                FPVector3 otherVel = dBody->Velocity;
                // The summed speed is compared against the surface's StunImpactThreshold, as on
                // static surfaces.
                if (FPMath.Abs(FPVector3.Dot(filter.b->Velocity, hitDir)) + FPMath.Abs(FPVector3.Dot(otherVel, hitDir)) >= surfaceDef.StunImpactThreshold) {
                  if (!filter.fg->Stunned || filter.fg->StunTimer > 1) {
                    if (!surfaceDef.ImpactOnContact)
                      SetStun(frame, info.Entity, filter.fg, filter.b);

                    FP randomForceMultiplier = 1;
                    FP randomAngle = frame.RNG->Next()*FP.PiTimes2;
                    filter.b->AddLinearImpulse((hitDir.Normalized * surfaceDef.StunImpactMultiplier + FPVector3.Up * surfaceDef.StunImpactMultiplier* FP._0_50) * randomForceMultiplier, new FPVector3(FPMath.Sin(randomAngle)*FP._0_05, FP._0_10, FPMath.Cos(randomAngle)*FP._0_05));
                    frame.Events.PlayerHit(filter.fg->Player, filter.t->Position, hitDir.Normalized);
                  }
                }
              }
            }
          }
          
          // Contacts within 50 degrees of up count as ground.
          if (FPVector3.Angle(normal, FPVector3.Up) < 50) {
            filter.fg->Grounded = true;
            FPVector3 vel = filter.b->Velocity;
            FP forceOnGround = FPVector3.Dot(vel, normal);
            if (forceOnGround < 0 && !filter.fg->Sliding) {
              // The change is 0.62 × forceOnGround × (normal − Up), so on flat ground it does
              // nothing. On a slope it shifts some speed into the slope.
              FPVector3 velProjectedOnNormal = vel - forceOnGround * normal;
              FPVector3 velProjectedOnPlane = vel - forceOnGround * FPVector3.Up;
              vel += (velProjectedOnPlane - velProjectedOnNormal) * (FP._0_50 + 1 * FP._0_04*3);
              filter.b->Velocity = vel;
            }
            filter.fg->groundNormal = normal;
            // A DynamicSurface on the other entity overrides any static surface asset.
            if (info.StaticData.Asset != null)
              filter.fg->currentSurface = info.StaticData.Asset.Id;
            if (frame.Unsafe.TryGetPointer<DynamicSurface>(info.Other, out DynamicSurface* surface))
              filter.fg->currentSurface = surface->Surface;
            
            // On a moving platform, the character is pushed out as on meshes, leaving 0.02
            // overlap. Velocity into the platform is removed and the character moves with the
            // platform's MoveAmount.
            if (frame.Unsafe.TryGetPointer<MovingObstacle>(info.Other, out MovingObstacle* platform)) {
              FPVector3 gravity = filter.b->Velocity - frame.SimulationConfig.Physics.Gravity * frame.DeltaTime * FP._0_50;
              // The upper clamp bound is the penetration minus 0.02, which keeps a small overlap
              // as on meshes.
              FPVector3 bestTempNormal = normal * FPMath.Clamp(penetration, 0, penetration - FP._0_02);
              FP mag = FPVector3.Dot(gravity, normal);
              if (mag < 0)
                gravity -= mag * normal;
              filter.t->Position += bestTempNormal;
              info.IgnoreCollision = true;
              filter.b->Velocity = gravity + frame.SimulationConfig.Physics.Gravity * frame.DeltaTime * FP._0_50;
              if (frame.Unsafe.TryGetPointer<Transform3D>(info.Other, out Transform3D* platformTransform))
                filter.t->Position += platform->MoveAmount;
            }
            // A rotating obstacle turns the character's offset from its center by this tick's
            // angles. DynamicRotate stops further contacts from applying the rotation again until
            // the flag is cleared.
            if (frame.Unsafe.TryGetPointer<RotatingObstacle>(info.Other, out RotatingObstacle* rotating) && frame.Unsafe.TryGetPointer<Transform3D>(info.Other, out Transform3D* rotatingTransform)) {
              if (!filter.fg->DynamicRotate) {
                FPVector3 dir = filter.t->Position - rotatingTransform->Position;
                FPVector3 eulerRot = FPQuaternion.Euler(rotating->AxisSpeed.X * frame.DeltaTime, rotating->AxisSpeed.Y * frame.DeltaTime, rotating->AxisSpeed.Z * frame.DeltaTime) * dir - dir;
                filter.t->Position += eulerRot;
                filter.fg->DynamicRotate = true;
              }
            }
            // Sinking platforms move the character by their MoveAmount on each such contact.
            if (frame.Unsafe.TryGetPointer(info.Other, out SinkingPlatform* sinkingPlatform) && frame.Unsafe.TryGetPointer(info.Other, out Transform3D* sinkingTransform)) {
              filter.t->Position += sinkingPlatform->MoveAmount;
            }
          }

          // Moving blocks are resolved along a single world axis chosen from the contact normal.
          // The bitmask allows one correction per axis per tick: bit 1 for Z, bit 2 for Y and bit
          // 4 for X.
          if (frame.Global->MovingBlockCount > 0 && frame.Unsafe.TryGetPointer<MovingBlock>(info.Other, out MovingBlock* block))
          {
            FP columnWidth = FP._0_01*70;
            FP heightOffset = FP._0_01*85;

            FPVector3 columnCheckNormal = normal;
            bool yHit = false;
            bool zHit = false;
            bool xHit = false;

            // Bits are kept in MovingBlockCollisionHack and cleared at the end of Update.
            uint yCheck = 1 << 1;

            uint xCheck = 1 << 2;
            uint zCheck = 1;
            
            bool isTop = false;
            bool up = false;
            
            // Normals are classified in order: Y above 0.85 is the top, then X beyond ±0.7, then
            // Z. A normal of (0.75, 0, 0.75) is therefore treated as an X contact.
            if (normal.Y > heightOffset) {
              columnCheckNormal = FPVector3.Up;
              isTop = true;
              yHit = true;
              up = true;

            } else if (normal.X > columnWidth) {
              columnCheckNormal = FPVector3.Right;
              xHit = true;

            } else if (normal.X < -columnWidth) {
              columnCheckNormal = -FPVector3.Right;
              xHit = true;

            } else if (normal.Z < -columnWidth) {
              columnCheckNormal = -FPVector3.Forward;
              zHit = true;
              up = true;
            }
            else if (normal.Z > columnWidth) {
              columnCheckNormal = FPVector3.Forward;
              zHit = true;
            }
            else {
              columnCheckNormal = -FPVector3.Up;
              yHit = true;
            }

            // A second contact on an axis already handled this tick is ignored, so stacked blocks
            // do not push the character twice.
            bool hit = false;
            if (xHit && (filter.fg->MovingBlockCollisionHack & xCheck) > 0) {
              info.IgnoreCollision = true;
              hit = true;
            }

            if (yHit && (filter.fg->MovingBlockCollisionHack & yCheck) > 0) {
              info.IgnoreCollision = true;
              hit = true;
            }

            if (zHit && (filter.fg->MovingBlockCollisionHack & zCheck) > 0) {
              info.IgnoreCollision = true;
              hit = true;
            }

            // Sliding into a breakable block skips the correction, although the contact itself is
            // not ignored unless an axis bit is already set.
            if (filter.fg->Sliding || filter.fg->SlideDashing) {
              if (block->CanBreak) {
                hit = true;
              }
            }
            
            // The first contact per axis sets its bit, grounds the character on a top hit, and
            // pushes it out along the chosen axis with 0.02 overlap, using the same
            // gravity-preserving projection as on platforms.
            if (!hit) {
              if (xHit)
                filter.fg->MovingBlockCollisionHack |= xCheck;
              if (yHit)
                filter.fg->MovingBlockCollisionHack |= yCheck;
              if (zHit)
                filter.fg->MovingBlockCollisionHack |= zCheck;
              if (isTop) {
                filter.fg->Grounded = true;
                filter.fg->groundNormal = columnCheckNormal;
              }
              
              if (info.StaticData.Asset != null)
                filter.fg->currentSurface = info.StaticData.Asset.Id;
              if (frame.Unsafe.TryGetPointer<DynamicSurface>(info.Other, out DynamicSurface* surface))
                filter.fg->currentSurface = surface->Surface;
              // The gravity half-step handling matches the mesh and platform cases.
              FPVector3 gravity = filter.b->Velocity - frame.SimulationConfig.Physics.Gravity * frame.DeltaTime * FP._0_50;
              FPVector3 bestTempNormal = columnCheckNormal * FPMath.Clamp(penetration, 0, penetration - FP._0_02);
              FP mag = FPVector3.Dot(gravity, columnCheckNormal);
              if (mag < 0)
                gravity -= mag * columnCheckNormal;
              filter.t->Position += bestTempNormal;
              info.IgnoreCollision = true;
              filter.b->Velocity = gravity + frame.SimulationConfig.Physics.Gravity * frame.DeltaTime * FP._0_50;

              // The block's MoveAmount is added once per tick, through MovingBlockCheck, and only
              // for contacts flagged as up: the top face and the −Z face.
              if (filter.fg->MovingBlockCheck <= 0 && frame.Unsafe.TryGetPointer<Transform3D>(info.Other, out Transform3D* blockTransform) && up) {
                filter.t->Position += block->MoveAmount;
                filter.fg->MovingBlockCheck = 1;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Starts a stun unless one is active; force restarts it. The character is treated as airborne
    /// and jumping, so the slide, jump and grounded logic in Update stays out of the way.
    /// </summary>
    public static void SetStun(Frame frame, EntityRef entity, FallGirl* fg, PhysicsBody3D* b, bool force = false) {
      if (!(fg->Stunned) || force) {
        // Unfreezing rotation lets the body tumble. Update refreezes all axes when the stun ends.
        b->RotationFreeze = RotationFreezeFlags.None;
        fg->Stunned = true;
        fg->Sliding = false;
        fg->StunTimer = 0;
        fg->CanDash = true;
        fg->Grounded = false;
        fg->Jumping = true;
        fg->JumpTimer = 0;
      }
    }
  }
}
