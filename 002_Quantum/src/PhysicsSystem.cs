/*
 * Advances every physics-driven entity by one deterministic frame. Update reads the stage and
 * blastzone rectangles and records each movable entity's previous position. It then collects the
 * visible, active physics bodies into one list and, for each, moves it with linecast collision
 * before integrating this frame's impulses, acceleration, gravity and knockback decay. Kinematic
 * bodies, parent objects and velocity modifiers are updated next. Bodies are then carried by the
 * ground or edge they rest on and clamped to the stage. Edge grabs, crowd push, triggers and
 * blastzones run last, all on that one list, which is not rebuilt during the frame.
 */
using System.Collections.Generic;
using Photon.Deterministic;
using Quantum;
using Quantum.Physics2D;

namespace Quantum
{
    /// <summary>
    /// Runs on the main thread once per frame. The static helpers TeleportEntity, MoveEntity and
    /// ComplexLinecast can be called from elsewhere; TeleportEntity sets TeleportedFlag, and the
    /// next Update turns that flag into Teleported.
    /// </summary>
    public class PhysicsSystem : SystemMainThread
    {
        /// <summary>
        /// Symmetric cap applied to both velocity axes of every active body at the end of its
        /// integration step, including bodies that cannot apply movement this frame.
        /// </summary>
        public static readonly FP DefaultMaxVelocity = 9999;
        /// <summary>
        /// How far each sensor linecast's start is pulled inward from the ECB point it begins at.
        /// For example, the floor sensor starts at the ECB top minus 0.05, and the left wall sensor
        /// starts at the ECB right minus 0.05.
        /// </summary>
        public static readonly FP ECBLinecastStartOffset = FP._0_05;
        /// <summary>
        /// Equals 0.15. While grounded, a wall hit only counts if its X lies within this margin of
        /// the ECB center on the wall's side: at or below center + 0.15 for a left wall, at or
        /// above center - 0.15 for a right wall.
        /// </summary>
        public static readonly FP ECBHorizontalDetectionOffset = FP._0_10 + FP._0_05;
        public static readonly FPVector2 MinECBSize = new FPVector2(FP._0_50, FP._0_50);
        /// <summary>
        /// A sensor hit that does not intersect still counts as contact when its
        /// DistanceToIntersect is between 0 and this value. The floor sensor raises the limit to
        /// 0.5 while grounded or forced to snap, and the ceiling sensor uses the center-to-top
        /// distance while grounded or on a ceiling.
        /// </summary>
        public static readonly FP MinCollisionDistance = FP._0_05;
        /// <summary>
        /// Equals 0.99. ComplexLinecast drops any hit whose normal has an absolute cross product
        /// above this with the cast direction. That means the normal is nearly perpendicular to the
        /// direction of travel, so the surface runs almost along the cast.
        /// </summary>
        public static readonly FP PerpendicularCollisionCrossValue = FP._1 - FP._0_01;

        /// <summary>
        /// The order of passes matters. Previous positions are recorded before anything moves, so
        /// the relative-movement pass can compute how far ground and edges moved. Edge grabs, crowd
        /// push, triggers and blastzones run after all bodies have been moved and clamped.
        /// </summary>
        public override unsafe void Update(Frame frame)
        {
            // When systems are disabled the whole step is skipped: no movement, no teleport-flag
            // update and no collision callbacks.
            if (!Utils.SystemsEnabled(frame))
            {
                return;
            }
            //Read the stage and blastzones, if they exist
            var deltaTime = GameTimeManager.DeltaTime(frame);

            //Set up the stage
            FPVector2 topLeft = new FPVector2(-999999, 999999);
            // Defaults used when no StageBounds or Blastzone entity exists. The huge stage
            // rectangle makes the later clamps have no effect. The default blastzone rectangle is
            // only used if a blastzone sets updateBlastzones, which never happens without one.
            FPVector2 bottomRight = new FPVector2(999999, -999999);
            FPVector2 blastzoneTopLeft = new FPVector2(-50, 50);
            FPVector2 blastzoneBottomRight = new FPVector2(50, -50);
            bool updateBlastzones = false;

            // StageBounds corners are local offsets added to the entity's position. If several
            // stage entities exist, the last one the filter visits decides the bounds.
            var stageFilter = frame.Filter<StageBounds, Transform2D>();
            while (stageFilter.NextUnsafe(out var stageEntity, out var stage, out var stageTransform))
            {
                topLeft = stage->TopLeft + stageTransform->Position;
                bottomRight = stage->BottomRight + stageTransform->Position;
            }

            // As with the stage, only the last Blastzone visited counts. Its TriggerEnabled alone
            // decides whether UpdateBlastzones runs at the end of the frame.
            var blastzoneFilter = frame.Filter<Blastzone, Transform2D>();
            while (blastzoneFilter.NextUnsafe(out var blastzoneEntity, out var blastzone, out var blastzoneTransform))
            {
                blastzoneTopLeft = blastzoneTransform->Position + blastzone->TopLeft;
                blastzoneBottomRight = blastzoneTransform->Position + blastzone->BottomRight;
                updateBlastzones = (bool) blastzone->TriggerEnabled;
            }

            //Clears the teleport flag for all movables
            var moveFilter = frame.Filter<Movable, Transform2D>();
            // TeleportedFlag is set by TeleportEntity at any point in a frame. Here it is
            // converted so that Teleported is true for exactly one Update and false on the next
            // unless another teleport happens.
            while (moveFilter.NextUnsafe(out var moveEntity, out var movable, out var moveTransform))
            {
                if (movable->TeleportedFlag)
                {
                    movable->TeleportedFlag = false;
                    movable->Teleported = true;
                }
                else
                {
                    movable->Teleported = false;
                }
                // The position is captured before any movement in this frame. Riders of this
                // entity later compute their carry offset from it, in the relative-movement pass.
                movable->PreviousPosition = moveTransform->Position;
            }
            
            // The list holds pointers to component data, shared by all later passes. Bodies hidden
            // by a visibility target with AlterPhysicsBody are left out completely, so they
            // neither move nor take part in edge grabs, crowd push, triggers or blastzones.
            // Inactive bodies are left out the same way.
            var activePhysicsBodies = new List<PhysicsBodyEntity>();
            var physicsBodyFilter = frame.Filter<PhysicsBody, GameEntity, Transform2D>();
            while (physicsBodyFilter.NextUnsafe(out var physicsBodyEntity, out var physicsBody, out var physicsGameEntity, out var physicsTransform))
            {
                if (EntityUtils.TryGetVisibilityTarget(frame, physicsBodyEntity, out var physicsBodyVTarget) &&
                    !physicsBodyVTarget->Visible && physicsBodyVTarget->AlterPhysicsBody)
                {
                    continue;
                }
                if (physicsBody->Active)
                {
                    activePhysicsBodies.Add(new PhysicsBodyEntity(physicsBodyEntity, physicsGameEntity, physicsBody, physicsTransform));
                }
            }

            for (int i = 0; i < activePhysicsBodies.Count; i++)
            {
                PhysicsBodyEntity activeBody = activePhysicsBodies[i];
                var activeBodyEntity = activeBody.Entity;
                GameEntity* activeBodyGameEntity = activeBody.GameEntity;
                PhysicsBody* activePhysicsBody = activeBody.PhysicsBody;
                Transform2D* activeBodyTransform = activeBody.Transform;

                // The same multiplier scales the velocity used by MoveAndCollide, the acceleration
                // step, gravity and knockback decay, so one value slows or speeds up the whole
                // body uniformly.
                FP velocity_multiplier = activePhysicsBody->RuntimePhysics.CalculateVelocityMultiplier(frame,activeBodyEntity, activePhysicsBody);
                
                // combat stays null when the entity has no combat component. Every later use
                // checks it first, so such bodies are treated as not hitstunned.
                EntityUtils.TryGetCombat(frame, activeBodyEntity, out var combat);
                // When this is false, MoveAndCollide still runs but skips translating by velocity
                // and most floor and ceiling callbacks, though overlap corrections still apply.
                // Impulses, acceleration, gravity and knockback decay are all skipped, leaving
                // only the velocity clamp and ground rotation below.
                var can_apply_movement = activePhysicsBody->CanApplyMovement(frame);
                //Only apply horizontal movement to the player when they can apply movement
                if (!can_apply_movement)
                {
                    MoveAndCollide(frame, deltaTime, activeBodyEntity, activeBodyGameEntity, activePhysicsBody, activeBodyTransform, can_apply_movement, velocity_multiplier);
                }
                else
                {
                    // Movement uses the velocity left from the previous frame. Impulses,
                    // acceleration and gravity are applied afterwards, so their effect on position
                    // shows up on the next frame.
                    MoveAndCollide(frame, deltaTime, activeBodyEntity, activeBodyGameEntity, activePhysicsBody,activeBodyTransform, can_apply_movement, velocity_multiplier);
                    activePhysicsBody->UpdateImpulses(frame, velocity_multiplier);
                    
                    bool is_hitstunned = false;
                    if (combat != null)
                    {
                        is_hitstunned = combat->IsHitStunned();
                    }

                    FP acceleration = 0;
                    // && binds tighter than ||. The body decelerates when target and current X
                    // share a sign and the target is smaller in size, or when the target is zero;
                    // otherwise it accelerates. Examples: velocity 8 and target 5 decelerate;
                    // velocity 3 and target 5 accelerate; velocity -3 and target 5 have different
                    // signs and accelerate.
                    if (FPMath.SignZero(activePhysicsBody->TargetVelocity.X) == FPMath.SignZero(activePhysicsBody->GetVelocity().X) && FPMath.Abs(activePhysicsBody->TargetVelocity.X) < FPMath.Abs(activePhysicsBody->GetVelocity().X) || activePhysicsBody->TargetVelocity.X == 0)
                    {
                        acceleration = activePhysicsBody->RuntimePhysics.CalculateDeceleration(frame,activeBodyEntity, activePhysicsBody, is_hitstunned);
                    }
                    else
                    {
                        acceleration = activePhysicsBody->RuntimePhysics.CalculateAcceleration(frame,activeBodyEntity, activePhysicsBody);
                    }
                    // The largest step is acceleration × multiplier × deltaTime. For example,
                    // acceleration 60 with multiplier 1 at deltaTime 1/60 gives a step of 1 per
                    // frame toward the target X velocity.
                    activePhysicsBody->SetVelocityX(frame,
                        MathUtils.MoveTowards(activePhysicsBody->GetVelocity().X, activePhysicsBody->TargetVelocity.X,
                            acceleration * velocity_multiplier * deltaTime));
                    // Gravity only acts while airborne. Grounded bodies keep their Y velocity
                    // unchanged here.
                    if (!activePhysicsBody->Grounded)
                    {
                        FP gravity = activePhysicsBody->RuntimePhysics.CalculateGravity(frame, activeBodyEntity, activePhysicsBody, is_hitstunned);
                        //Apply gravity
                        FP fall_speed = activePhysicsBody->RuntimePhysics.CalculateFallSpeed(frame,activeBodyEntity, activePhysicsBody, is_hitstunned);
                        // Gravity is only added while the body is not already falling faster than
                        // fall_speed, and the result is clamped to -fall_speed. For example, with
                        // fall_speed 10, velocity -9.8 and gravity 30 at 1/60, the result is
                        // -10.3, which is clamped to -10. A body already at -12 gets no gravity
                        // and keeps -12.
                        if (activePhysicsBody->GetVelocity().Y >= -fall_speed)
                        {
                            activePhysicsBody->AddVelocityY(frame,
                                -(gravity * velocity_multiplier * deltaTime));

                            if (activePhysicsBody->GetVelocity().Y < -fall_speed)
                            {
                                activePhysicsBody->SetVelocityY(frame, -fall_speed);
                            }
                        }
                    }

                    // The cap is applied once. When hitstun has lasted at least
                    // AutoLinkSpeedCapFrameCheck frames, both knockback axes are clamped to
                    // AutoLinkSpeedCap and the flag is cleared. Without a combat component the
                    // flag stays set and the clamp never happens.
                    if (activePhysicsBody->CapKnockbackVelocity)
                    {
                        var combat_settings_data = frame.SimulationConfig.GetCombatSettingsData(frame);
                        if (combat != null &&
                            combat->GetHitStunnedFrames() >=
                            combat_settings_data.AutoLinkSpeedCapFrameCheck)
                        {
                            activePhysicsBody->CapKnockbackVelocity = false;
                            activePhysicsBody->ClampKnockbackVelocityX(combat_settings_data.AutoLinkSpeedCap);
                            activePhysicsBody->ClampKnockbackVelocityY(combat_settings_data.AutoLinkSpeedCap);
                        }
                    }
                    
                    // The decay is split along the knockback direction: Y shrinks by |sin| and X
                    // by |cos| of the same angle, computed once before either axis changes. For
                    // example, knockback (3,4) with decay 60 at 1/60 shrinks Y by 0.8 and X by
                    // 0.6, giving (2.4,3.2) and keeping the direction.
                    FP knockbackAngle = FPMath.Atan2(activePhysicsBody->GetKnockbackVelocity().Y, activePhysicsBody->GetKnockbackVelocity().X);
                    activePhysicsBody->SetKnockbackVelocityY(frame, MathUtils.MoveTowards(activePhysicsBody->GetKnockbackVelocity().Y, 0, FPMath.Abs(FPMath.Sin(knockbackAngle) * activePhysicsBody->RuntimePhysics.KnockbackDecay * velocity_multiplier * deltaTime)));
                    activePhysicsBody->SetKnockbackVelocityX(frame, MathUtils.MoveTowards(activePhysicsBody->GetKnockbackVelocity().X, 0,  FPMath.Abs(FPMath.Cos(knockbackAngle) * activePhysicsBody->RuntimePhysics.KnockbackDecay * velocity_multiplier * deltaTime)));
                }
                
                activePhysicsBody->ClampVelocityX(DefaultMaxVelocity);
                activePhysicsBody->ClampVelocityY(DefaultMaxVelocity);

                // Runs for every active body, whether or not it could apply movement this frame.
                activePhysicsBody->UseGroundRotation(frame, activeBodyGameEntity, false);
            }

            // Kinematic bodies move only by their own velocity, with no collision. Their position
            // is clamped to the stage rectangle: X between left and right, and Y between bottom
            // and top.
            var kinematicFilter = frame.Filter<KinematicBody, Transform2D>();
            while (kinematicFilter.NextUnsafe(out var kinematicEntity, out var kinematicBody, out var kinematicTransform))
            {
                // A visibility target with AlterKinematicBody freezes hidden kinematic bodies, and
                // their PreviousPosition is not refreshed.
                if (EntityUtils.TryGetVisibilityTarget(frame, kinematicEntity, out var kinematicVTarget) &&
                    !kinematicVTarget->Visible && kinematicVTarget->AlterKinematicBody)
                {
                    continue;
                }
                if (kinematicBody->Active)
                {
                    // PreviousPosition is refreshed right before the move, so bodies standing on
                    // this platform are later carried by exactly this frame's displacement.
                    if (EntityUtils.TryGetMovable(frame, kinematicEntity, out var kinematicMoveable, true))
                    {
                        kinematicMoveable->PreviousPosition = kinematicTransform->Position;
                    }
                    kinematicTransform->Position += kinematicBody->Velocity * deltaTime;
                    kinematicTransform->Position.X = FPMath.Clamp(kinematicTransform->Position.X, topLeft.X, bottomRight.X);
                    kinematicTransform->Position.Y = FPMath.Clamp(kinematicTransform->Position.Y, bottomRight.Y, topLeft.Y);
                }
            }
            // Only parent objects that have no parent of their own are updated here.
            var parentFilter = frame.Filter<ParentObject>();
            while (parentFilter.NextUnsafe(out var parentEntity, out var parent))
            {
                if (parent->ParentEntity == EntityRef.None)
                    parent->Update(frame, parentEntity);
            }

            // Velocity modifiers update after all bodies have moved, so their changes apply to
            // movement from the next frame on.
            var speedModFilter = frame.Filter<VelocityModifier>();
            while (speedModFilter.NextUnsafe(out var entity, out var speedMod))
            {
                speedMod->Update(frame, entity);
            }

            //Update relative movement for all bodies
            for (int i = 0; i < activePhysicsBodies.Count; i++)
            {
                PhysicsBodyEntity activeBody = activePhysicsBodies[i];
                PhysicsBody* activePhysicsBody = activeBody.PhysicsBody;
                Transform2D* activeBodyTransform = activeBody.Transform;
                
                // Carry from a grabbed edge takes precedence over carry from the ground, and
                // neither is applied when the edge or ground entity lacks a Transform or Movable.
                // The offset comes from that entity's current position and the PreviousPosition
                // recorded earlier in this frame.
                bool edgeGrabbing = false;
                if (EntityUtils.TryGetEdgeGrab(frame, activeBody.Entity, out var edgeGrab) && edgeGrab->EdgeEntity != EntityRef.None)
                {
                    if (EntityUtils.TryGetTransform(frame, edgeGrab->EdgeEntity, out var edgeTransform) && EntityUtils.TryGetMovable(frame, edgeGrab->EdgeEntity, out var edgeMovable, true))
                    {
                        activeBodyTransform->Position += PhysicsUtils.RelativeMovement(edgeTransform->Position, edgeMovable->PreviousPosition);
                        edgeGrabbing = true;
                    }
                }

                if (!edgeGrabbing && activePhysicsBody->GroundEntity != EntityRef.None)
                {
                    if (EntityUtils.TryGetTransform(frame, activePhysicsBody->GroundEntity, out var groundTransform) && EntityUtils.TryGetMovable(frame, activePhysicsBody->GroundEntity, out var groundMovable, true))
                    {
                        activeBodyTransform->Position += PhysicsUtils.RelativeMovement(groundTransform->Position, groundMovable->PreviousPosition);
                    }
                }

                // These are local ECB values, not global ones. They shift the vertical clamp range
                // by the ECB's center offset.
                FPVector2 ecbCenter = activePhysicsBody->ECB.Center();
                FP distToTopFromCenter = activePhysicsBody->ECB.Top.Y - ecbCenter.Y;
                FP distToCenterFromBottom = -ecbCenter.Y;

                //Clamps the players position to the level edge
                activeBodyTransform->Position.X = FPMath.Clamp(activeBodyTransform->Position.X, topLeft.X, bottomRight.X);
                // For example, with the stage Y from -10 to 10, a local ECB center Y of 1 and a
                // top of 2, distToTopFromCenter is 1 and distToCenterFromBottom is -1. The
                // position Y is therefore clamped to the range -11 to 9.
                activeBodyTransform->Position.Y = FPMath.Clamp(activeBodyTransform->Position.Y, bottomRight.Y + distToCenterFromBottom, topLeft.Y - distToTopFromCenter);
            }

            // These run after every body has its final position for the frame, so edge detection,
            // push overlap and trigger overlap all see settled positions.
            CheckEdgeGrabs(frame, activePhysicsBodies);
            UpdateCrowdPush(frame, activePhysicsBodies);
            UpdateTriggers(frame, activePhysicsBodies);

            //Do blastzone checks if the enabled trigger is true
            if (updateBlastzones)
            {
                UpdateBlastzones(frame, activePhysicsBodies, blastzoneTopLeft, blastzoneBottomRight);
            }
        }

        /// <summary>
        /// Moves one body and resolves contacts. It updates the ECB, adjusts velocity for sliding
        /// on ceilings, walls or ground, and picks the thin-platform mask. It then keeps the body
        /// on a ledge if needed, moves along a center linecast, and runs floor and ceiling sensors
        /// before the wall sensors. Contact callbacks and bounce follow, then wall-jump sensing.
        /// Finally it stores GlobalVelocity and the ECB center for the next frame.
        /// </summary>
        private unsafe void MoveAndCollide(Frame frame, FP deltaTime, EntityRef entity, GameEntity* gameEntity, PhysicsBody* physicsBody, Transform2D* transform, bool canApplyMovement, FP velocityMultiplier)
        {
            //Reference to the characters PhysicsData
            if (!frame.TryFindAsset(physicsBody->DefaultPhysicsData, out PhysicsData physicsData)) return;
            
            // The ECB must be refreshed first, because its size and global points are read
            // throughout the rest of the method.
            physicsBody->ECB.Update(frame, physicsData, gameEntity, physicsBody);

            //Collision information is initialized and reset in subsequent calls
            LinecastHitInfo collisionInfo = new LinecastHitInfo();  //Collision info used for bounce

            //Set when the movement linecast forces standing on a thin platform
            bool snapToHit = false;

            //Initialize resource references we will need before the loop      
            FPVector2 ecbSize = physicsBody->ECB.Size();
            // These normals come from the contacts recorded on earlier frames and drive this
            // frame's slide corrections before any new collision is found.
            FPVector2 ceilingNormal = physicsBody->CeilingNormal;
            FPVector2 groundNormal = physicsBody->GroundNormal;
            FPVector2 leftWallNormal = physicsBody->LeftWallNormal;
            FPVector2 rightWallNormal = physicsBody->RightWallNormal;

            // finalVelocity is a local copy. The slide corrections below change it without
            // changing the stored velocity, except where Multiply* calls damp the stored value.
            FPVector2 finalVelocity = physicsBody->GetTotalVelocity(frame) * velocityMultiplier;
            
            //Leave the ground if the player is moving
            if (physicsBody->Grounded && finalVelocity.Y != 0)
                physicsBody->LeaveGround(frame);
            
            //Context aware collision corrections
            if (physicsBody->CorrectionEnabled && !physicsBody->BounceEnabled)
            {
                // Slide corrections are skipped while bouncing. Airborne bodies may slide on a
                // ceiling only with a normal Y strictly between -0.98 and 0, a tilted ceiling. On
                // walls the normal Y must be strictly between -0.95 and -0.2, a wall that faces
                // partly downward.
                if (!physicsBody->Grounded)
                {
                    FP ceilingMinAngleAllowed = 0;
                    FP ceilingMaxAngleAllowed = -(FP._1 - FP._0_02);
                    FP wallMinAngleAllowed = -FP._0_20;
                    FP wallMaxAngleAllowed = -(FP._1 - FP._0_05);

                    //Sliding on the ceiling
                    if (physicsBody->SlideOnCeiling && physicsBody->OnCeiling && ceilingNormal != FPVector2.Zero && finalVelocity.Y > 0)
                    {
                        // On a tilted ceiling, upward speed is turned into motion along the
                        // surface. A ceiling outside the range instead quarters the stored Y
                        // velocity and leaves this frame's finalVelocity unchanged.
                        if (ceilingNormal.Y < ceilingMinAngleAllowed && ceilingNormal.Y > ceilingMaxAngleAllowed)
                        {
                            FPVector2 slideVector = FPVector2.Up;
                            if (physicsBody->CeilingSlideDirection == SlideDirection.Down)
                            {
                                slideVector = FPVector2.Down;
                            }

                            FPVector2 surfaceSlide = PhysicsUtils.CalculateSurfaceSlideVector(ceilingNormal, slideVector);
                            finalVelocity = surfaceSlide * finalVelocity.Y;
                        }
                        else
                        {
                            // Only the stored velocity is quartered, so the reduction shows from
                            // the next frame, while this frame still moves at full upward speed.
                            physicsBody->MultiplyVelocityY(frame, FP._0_25);
                        }
                    }

                    //Sliding on the left wall
                    if (physicsBody->SlideOnWalls && physicsBody->OnLeftWall && leftWallNormal != FPVector2.Zero && finalVelocity.X < 0 && finalVelocity.Y >= 0)
                    {
                        // This only applies when moving left without falling. On a qualifying wall
                        // the horizontal speed becomes speed along the surface, and the stored X
                        // velocity is halved. On any other left wall the stored X velocity is
                        // quartered instead.
                        if (leftWallNormal.Y < wallMinAngleAllowed && leftWallNormal.Y > wallMaxAngleAllowed)
                        {
                            FPVector2 slideVector = FPVector2.Up;
                            if (physicsBody->WallSlideDirection == SlideDirection.Down)
                            {
                                slideVector = FPVector2.Down;
                            }

                            FPVector2 surfaceSlide = PhysicsUtils.CalculateSurfaceSlideVector(leftWallNormal, slideVector);
                            finalVelocity = surfaceSlide * FPMath.Abs(finalVelocity.X);

                            // The slide itself uses finalVelocity; halving the stored X velocity
                            // makes repeated pushing into the wall lose speed frame by frame.
                            physicsBody->MultiplyVelocityX(frame, FP._0_50);
                        }
                        else
                        {
                            physicsBody->MultiplyVelocityX(frame, FP._0_25);
                        }
                    }

                    //Sliding on the right wall
                    if (physicsBody->SlideOnWalls && physicsBody->OnRightWall && rightWallNormal != FPVector2.Zero && finalVelocity.X > 0 && finalVelocity.Y >= 0)
                    {
                        // Mirror of the left-wall case: it requires moving right without falling,
                        // on a right wall whose normal Y lies in the same range.
                        if (rightWallNormal.Y < wallMinAngleAllowed && rightWallNormal.Y > wallMaxAngleAllowed)
                        {
                            FPVector2 slideVector = FPVector2.Up;
                            if (physicsBody->WallSlideDirection == SlideDirection.Down)
                            {
                                slideVector = FPVector2.Down;
                            }

                            FPVector2 surfaceSlide = PhysicsUtils.CalculateSurfaceSlideVector(rightWallNormal, slideVector);
                            finalVelocity = surfaceSlide * FPMath.Abs(finalVelocity.X);

                            physicsBody->MultiplyVelocityX(frame, FP._0_50);
                        }
                        else
                        {
                            physicsBody->MultiplyVelocityX(frame, FP._0_25);
                        }
                    }
                }
                else if (physicsBody->SlideOnGround && groundNormal != FPVector2.Zero)
                {
                    //Sliding on the ground
                    FPVector2 slopeVector = new FPVector2(groundNormal.Y, -groundNormal.X);
                    // The tangent is the ground normal rotated by -90°, and the Y velocity is
                    // dropped. Flat ground (0,1) gives (1,0), so the body moves horizontally. A
                    // normal of (-0.6,0.8) gives (0.8,0.6), so moving right climbs the slope at
                    // the same speed.
                    finalVelocity = slopeVector * finalVelocity.X; 
                }
            }

            // Thin platforms are ignored when the flag is set, while the ignore countdown is
            // running, or while moving upward. The countdown only ticks down when the flag is off.
            bool ignoreThinPlatforms = false;
            if (physicsBody->IgnoreThinPlatforms)
            {
                ignoreThinPlatforms = true;
            }
            else
            {
                if (!FrameCountUtils.IsFrameCountDownComplete(physicsBody->IgnoreThinPlatformFrames))
                {
                    ignoreThinPlatforms = true;
                    physicsBody->IgnoreThinPlatformFrames = FrameCountUtils.UpdateFrameCountdown(frame, physicsBody->IgnoreThinPlatformFrames);
                }

                if (finalVelocity.Y > FP._0)
                {
                    ignoreThinPlatforms = true;
                }
            }

            // The floor mask depends on the thin-platform decision. Ceiling and wall sensors
            // always use the default mask.
            int floorLayerMask = PhysicsUtils.GetFloorLayerMask(frame, ignoreThinPlatforms);
            int defaultLayerMask = PhysicsUtils.GetDefaultLayerMask(frame);

            //Check if the player is leaving the ledge
            bool canLeaveEdges = physicsBody->CanLeaveEdges;
            // When edges cannot be left and the probe finds no valid ground under the predicted
            // position, the body is snapped to the closest ledge point found by halving the step.
            // OnReachLedge is then raised.
            if (!canLeaveEdges && IsOnLedge(frame, deltaTime, entity, transform, finalVelocity, groundNormal, physicsData, floorLayerMask))
            {
                MoveToClosestLedge(frame, deltaTime, entity, transform, finalVelocity, groundNormal, physicsData, floorLayerMask);
                physicsBody->OnReachLedge(frame);
                // A grounded body held at a ledge loses all velocity, so it stops at the edge
                // instead of pressing against it.
                if (physicsBody->Grounded)
                {
                    physicsBody->SetVelocity(frame, FPVector2.Zero);
                    finalVelocity = FPVector2.Zero;
                }
            }
            if (canApplyMovement)
            {
                // Moves below 0.01 on both axes skip the linecast and are applied directly. Only
                // larger moves are checked against surfaces along the path.
                if (FPMath.Abs(finalVelocity.X) > FP._0_01 || FPMath.Abs(finalVelocity.Y) > FP._0_01)
                {
                    //Check for collision in the direction we want to move
                    LinecastHitInfo collision = CheckCollisionFromCenter(frame, deltaTime, entity, physicsBody, transform, finalVelocity, floorLayerMask, !ignoreThinPlatforms);

                    //Correct our position if the linecast intersects the platform
                    if (collision.Hit != null && collision.Intersects)
                    {
                        // The movement hit becomes the preferred bounce contact; later sensors
                        // only fill collisionInfo while it is still empty.
                        collisionInfo = collision; //for bounce
                        snapToHit = collision.ForceStandOnThinPlatform;
                        if (physicsBody->CorrectionEnabled)
                        {
                            // When correction is disabled an intersecting hit leaves the position
                            // unchanged for this step, apart from the sensor snaps below.
                            if (snapToHit)
                            {
                                // check if standing on platform
                                transform->Position = collision.Hit.Value.Point;
                            }
                            else
                            {
                                //Collision Frame Update
                                //This() moves the player to the hit point
                                transform->Position = collision.Hit.Value.Point;
                                //Next, we subtract the ECB half extents because we want to put the player back where it
                                //was before it hit the wall but keep the small move it made
                                transform->Position.Y -= ecbSize.Y * FP._0_50;
                                //Then we add the ECB extents with a bit of padding again so its not overlapping
                                FPVector2 pushback = collision.Hit.Value.Normal;
                                
                                // A head-on hit (dot ≤ -0.5, within 60° of facing the surface)
                                // bends the pushback toward the reverse of the motion and damps
                                // velocity by 2%. For example, an ECB of 1×2 falling straight onto
                                // a normal of (0,1) is placed at hit.Y - 1 + 0.66, net 0.34 below
                                // the hit point.
                                FPVector2 distDir = (finalVelocity * deltaTime).Normalized;
                                if (FPVector2.Dot(collision.Hit.Value.Normal, distDir) <= -FP._0_50)
                                {
                                    pushback = (pushback - distDir) * FP._0_50;
                                    pushback = pushback.Normalized;
                                    physicsBody->MultiplyVelocity(frame, 1 - FP._0_02);
                                }
                                
                                // Pushback is scaled by a third of the ECB size on each axis.
                                pushback.X *= ecbSize.X * FP._0_33;
                                pushback.Y *= ecbSize.Y * FP._0_33;
                                transform->Position += pushback;
                            }
                        }
                    }
                    else
                    {
                        // No intersecting hit along the path, so the full frame displacement is
                        // applied.
                        transform->Position += finalVelocity * deltaTime;
                    }
                }
                else
                {
                    transform->Position += finalVelocity * deltaTime;
                }
            }

            bool floorCollision = false;
            bool ceilingCollision = false;
            bool leftWallCollision = false;
            bool rightWallCollision = false;

            bool snapToFloor = false;
            bool snapToCeiling = false;
            bool snapToLeftWall = false;
            bool snapToRightWall = false;

            // The ECB points are taken after movement, so the sensors test the new position.
            FPVector2 ecbCenter = physicsBody->ECB.GlobalCenter(transform);
            FPVector2 ecbTop = physicsBody->ECB.GlobalTop(transform);
            FPVector2 ecbBottom = physicsBody->ECB.GlobalBottom(transform);

            // The floor sensor runs from near the ECB top down to its bottom, and the ceiling
            // sensor from near the bottom up to the top. Each returns at most one hit, chosen by
            // ComplexLinecast.
            LinecastHitInfo tempFloorCollision = CheckFloorCollision(frame, entity, physicsBody, transform, ecbTop, ecbBottom, floorLayerMask);
            LinecastHitInfo tempCeilingCollision = CheckCeilingCollision(frame, entity, physicsBody, transform, ecbBottom, ecbTop, defaultLayerMask);

            bool floorSet = false;
            bool finalDecisionSet = false;
            bool wallDecisionSet = false;
            bool floorCorrectionSet = false;
            bool wallCorrectionSet = false;

            //Check for floor/ceiling collisions
            if (tempFloorCollision.Hit != null)
            {
                // While grounded or forced to snap, a floor up to 0.5 below the ECB bottom still
                // counts as contact. This keeps grounded bodies attached when the ground drops
                // away by a small amount.
                FP minCollisionDistance = MinCollisionDistance;
                if (physicsBody->Grounded || physicsBody->ForceSnapToGround)
                {
                    minCollisionDistance = FP._0_50;
                }
                
                bool isValidFloor = true;
                // A thin platform only counts as floor when the movement cast forced a stand on
                // it, or when CanStandOnThinPlatform accepts the hit height.
                if (PhysicsUtils.IsThinPlatformLayer(frame, tempFloorCollision.HitLayer))
                {
                    //if the hit point y is above the ground we don't want to hit the platform if it is a different type
                    bool isStandingOnPlatform = snapToHit; // true in intersection case

                    if (!isStandingOnPlatform && !physicsBody->CanStandOnThinPlatform(physicsData, transform, tempFloorCollision.Hit.Value.Point.Y))
                    {
                        isValidFloor = false;
                    }
                }
                if (isValidFloor)
                {
                    // DistanceToIntersect is -1 unless a sensor computed it, so the >= 0 check
                    // rejects hits that are neither intersecting nor measured. A contact whose
                    // normal is not valid ground sets floorCollision without floorSet, which leads
                    // to the slide-off branch below.
                    if (tempFloorCollision.Intersects || (tempFloorCollision.DistanceToIntersect >= 0 && tempFloorCollision.DistanceToIntersect <= minCollisionDistance))
                    {
                        floorCollision = true;
                        if (PhysicsUtils.IsValidGround(tempFloorCollision.Hit.Value.Normal, physicsData))
                        {
                            floorSet = true;
                        }
                    }
                }
            }
            if (tempCeilingCollision.Hit != null)
            {
                FP minCollisionDistance = MinCollisionDistance;
                // Things are weird when grounded - MinCollisionDistance will not cut it, and we need to use the distance from center to the bottom of the ECB
                if (physicsBody->Grounded || physicsBody->OnCeiling)
                {
                    // While grounded or on a ceiling the ceiling contact range widens to the full
                    // center-to-top distance of the ECB.
                    minCollisionDistance = FPMath.Abs(ecbCenter.Y - ecbTop.Y);
                }
                if (tempCeilingCollision.Intersects || (tempCeilingCollision.DistanceToIntersect >= 0 && tempCeilingCollision.DistanceToIntersect <= minCollisionDistance))
                {
                    ceilingCollision = true;
                }
            }

            //If both collide, take the nearest
            if (floorCollision && ceilingCollision)
            {
                // A floor hit at or above the ceiling hit means the two surfaces overlap the body
                // from opposite sides. The surface whose hit point, pushed out by its normal, is
                // closer to the previous center wins alone.
                if (MathUtils.TruncFP(tempFloorCollision.Hit.Value.Point.Y) >= MathUtils.TruncFP(tempCeilingCollision.Hit.Value.Point.Y))
                {
                    FP floorCollisionDist = FPVector2.DistanceSquared(
                        physicsBody->ECB.PreviousGlobalCenter,
                        tempFloorCollision.Hit.Value.Point + tempFloorCollision.Hit.Value.Normal);
                    FP ceilCollisionDist = FPVector2.DistanceSquared(
                        physicsBody->ECB.PreviousGlobalCenter,
                        tempCeilingCollision.Hit.Value.Point + tempCeilingCollision.Hit.Value.Normal);

                    if (floorCollisionDist < ceilCollisionDist)
                        snapToFloor = true;
                    else
                        snapToCeiling = true;
                    finalDecisionSet = true;
                }
                else
                {
                    // Otherwise both snaps run, and the floor branch below places the body between
                    // them.
                    snapToFloor = true;
                    snapToCeiling = true;
                }
            }
            else
            {
                if (floorCollision)
                    snapToFloor = true;
                if (ceilingCollision)
                    snapToCeiling = true;
            }
            
            //Set to ground
            if (snapToFloor)
            {
                //Frame correction
                if (physicsBody->CorrectionEnabled)
                {
                    // Both surfaces touch with no winner. The body is placed at the averaged point
                    // plus averaged normal, lowered by half the ECB height, and its velocity is
                    // cut to 40%. For example, floor (0,0) with normal (0,1) and ceiling (0,2)
                    // with normal (0,-1) give (0,1).
                    if (ceilingCollision && !finalDecisionSet)
                    {
                        // most of the time headbutting a ceiling is the desired behavior
                        // however when both ceil collision and floor collision preexist but are not on the same axis we need to resolve
                        // by aligning the player along the fastest axis
                        FPVector2 point = (tempFloorCollision.Hit.Value.Point + tempCeilingCollision.Hit.Value.Point) * FP._0_50;
                        FPVector2 normal = (tempFloorCollision.Hit.Value.Normal + tempCeilingCollision.Hit.Value.Normal) * FP._0_50;
                        transform->Position = point + normal;
                        transform->Position.Y -= ecbSize.Y * FP._0_50;
                        physicsBody->MultiplyVelocity(frame, FP._0_20 + FP._0_20);
                        floorCorrectionSet = true;
                    }
                    else
                    {
                        // Raises or lowers the body so its ECB bottom lands exactly on the floor
                        // hit.
                        transform->Position.Y += tempFloorCollision.Hit.Value.Point.Y - ecbBottom.Y;
                    }
                }

                //Game Frame updates
                if (canApplyMovement)
                {
                    // A surface that is not valid ground makes the body leave the ground unless it
                    // is holding an edge. When falling, it is sent along the surface at speed 5
                    // with Y equal to -5×|normal X|. For example, a normal of (0.8,0.6) gives
                    // (3,-4).
                    if (floorSet)
                    {
                        physicsBody->OnTouchFloor(frame, transform, tempFloorCollision, false);
                    }
                    else
                    {
                        bool shouldBounce = true;
                        if (EntityUtils.TryGetEdgeGrab(frame, entity, out var edgeGrab) && edgeGrab->EdgeEntity != EntityRef.None)
                        {
                            shouldBounce = false;
                        }
                        
                        if (shouldBounce)
                        {
                            //Stop grounding
                            if (physicsBody->Grounded)
                                physicsBody->LeaveGround(frame);

                            if (finalVelocity.Y < 0)  //Floor collision follows wall logic
                            {
                                physicsBody->SetVelocity(frame, new FPVector2(tempFloorCollision.Hit.Value.Normal.Y, -tempFloorCollision.Hit.Value.Normal.X) *
                                                     FPMath.Sign(tempFloorCollision.Hit.Value.Normal.X) * FP._5);
                            }
                        }
                    }

                    // The floor contact is recorded only when movement could apply. On frames
                    // without movement, OnFloor is neither set here nor cleared below.
                    if (collisionInfo.Hit == null)
                        collisionInfo = tempFloorCollision;
                    physicsBody->OnFloor = true;
                }
            }
            else if (canApplyMovement)
                physicsBody->OnLeaveFloor(frame);

            if (snapToCeiling)
            {
                if (physicsBody->CorrectionEnabled)
                {
                    // Skipped when the floor branch already averaged the position between floor
                    // and ceiling.
                    if (!floorCorrectionSet)
                    {
                        transform->Position.Y += tempCeilingCollision.Hit.Value.Point.Y - ecbTop.Y;
                    }
                }

                if (canApplyMovement)
                {
                    // OnTouchCeiling is raised whenever the ceiling snaps during a movement frame;
                    // there is no ground-validity test as there is for the floor.
                    physicsBody->OnTouchCeiling(frame, tempCeilingCollision);
                    if (collisionInfo.Hit == null)
                        collisionInfo = tempCeilingCollision;
                    physicsBody->OnCeiling = true;
                }
            }
            else if (canApplyMovement)
                physicsBody->OnLeaveCeiling(frame);
            
            //Check for Wall Collision
            ecbCenter = physicsBody->ECB.GlobalCenter(transform);

            // The wall sensors use the position after the floor and ceiling snaps, so a vertical
            // correction cannot leave a stale wall test.
            FPVector2 ecbLeft = physicsBody->ECB.GlobalLeft(transform);
            FPVector2 ecbRight = physicsBody->ECB.GlobalRight(transform);

            // Each wall sensor runs across the whole ECB width, from the opposite side outward.
            // The left sensor runs from near the right point past the left point, and the right
            // sensor does the mirror.
            LinecastHitInfo tempLeftWallCollision = CheckLeftWallCollision(frame, entity, physicsBody, transform, ecbRight, ecbLeft, defaultLayerMask);
            LinecastHitInfo tempRightWallCollision = CheckRightWallCollision(frame, entity, physicsBody, transform, ecbLeft, ecbRight, defaultLayerMask);

            // Walls must pass IsValidWall and use the fixed 0.05 contact distance; there is no
            // widened range as there is for floor and ceiling.
            if (tempLeftWallCollision.Hit != null && PhysicsUtils.IsValidWall(tempLeftWallCollision.Hit.Value.Normal, physicsData, false))
            {
                if (tempLeftWallCollision.Intersects || (tempLeftWallCollision.DistanceToIntersect >= 0 && tempLeftWallCollision.DistanceToIntersect <= MinCollisionDistance))
                {
                    leftWallCollision = true;
                }
            }
            if (tempRightWallCollision.Hit != null && PhysicsUtils.IsValidWall(tempRightWallCollision.Hit.Value.Normal, physicsData, false))
            {
                if (tempRightWallCollision.Intersects || (tempRightWallCollision.DistanceToIntersect >= 0 && tempRightWallCollision.DistanceToIntersect <= MinCollisionDistance))
                {
                    rightWallCollision = true;
                }
            }

            //If both collide, take the nearest
            if (leftWallCollision && rightWallCollision)
            {
                // The same overlap test as floor and ceiling, on X: a left hit at or right of the
                // right hit means the body is pinched between them.
                if (MathUtils.TruncFP(tempLeftWallCollision.Hit.Value.Point.X) >= MathUtils.TruncFP(tempRightWallCollision.Hit.Value.Point.X))
                {
                    FP leftWallCollisionDist = FPVector2.DistanceSquared(
                        physicsBody->ECB.PreviousGlobalCenter,
                        tempLeftWallCollision.Hit.Value.Point + tempLeftWallCollision.Hit.Value.Normal);
                    FP rightWallCollisionDist = FPVector2.DistanceSquared(
                        physicsBody->ECB.PreviousGlobalCenter,
                        tempRightWallCollision.Hit.Value.Point + tempRightWallCollision.Hit.Value.Normal);

                    if (leftWallCollisionDist < rightWallCollisionDist)
                        snapToLeftWall = true;
                    else
                        snapToRightWall = true;
                    wallDecisionSet = true;
                }
                else
                {
                    snapToLeftWall = true;
                    snapToRightWall = true;
                }
            }
            else
            {
                if (leftWallCollision)
                    snapToLeftWall = true;
                if (rightWallCollision)
                    snapToRightWall = true;
            }

            //Set left wall collision
            if (snapToLeftWall)
            {
                //Check if the player is not already grounded or if the ground is a valid ground and the left wall collision is close to it
                bool isValidWall = false;

                // An airborne body accepts any wall. A grounded one only accepts a hit that is not
                // itself valid ground and lies within ECBHorizontalDetectionOffset of the center,
                // so ground slopes are not mistaken for walls.
                if (!physicsBody->Grounded)
                {
                    isValidWall = true;
                }
                else if (!PhysicsUtils.IsValidGround(tempLeftWallCollision.Hit.Value.Normal, physicsData) &&
                         MathUtils.TruncFP(tempLeftWallCollision.Hit.Value.Point.X) <=
                         MathUtils.TruncFP(ecbCenter.X + ECBHorizontalDetectionOffset))
                {
                    isValidWall = true;
                }
                if (isValidWall)
                {
                    //Frame correction
                    if (physicsBody->CorrectionEnabled)
                    {
                        // Pinched with no winner: the body goes to the averaged point plus
                        // averaged normal scaled by the ECB size, and its velocity drops to 40%.
                        // For example, left (-1,0) with normal (1,0) and right (1,0) with normal
                        // (-1,0) give (0,0). wallCorrectionSet then stops the right wall from
                        // moving it again.
                        if (rightWallCollision && !wallDecisionSet)
                        {
                            FPVector2 point = (tempLeftWallCollision.Hit.Value.Point +
                                               tempRightWallCollision.Hit.Value.Point) * FP._0_50;
                            FPVector2 normal = (tempLeftWallCollision.Hit.Value.Normal +
                                                tempRightWallCollision.Hit.Value.Normal) * FP._0_50;
                            normal.X *= ecbSize.X;
                            normal.Y *= ecbSize.Y;
                            transform->Position = point + normal;
                            physicsBody->MultiplyVelocity(frame, FP._0_20 + FP._0_20);
                            wallCorrectionSet = true;
                        }
                        else
                        {
                            // Moves the body horizontally so the ECB left point lands on the wall
                            // hit.
                            transform->Position.X += tempLeftWallCollision.Hit.Value.Point.X - ecbLeft.X;
                        }
                    }

                    //Game Frame updates
                    if (canApplyMovement)
                    {
                        physicsBody->OnTouchLeftWall(frame, tempLeftWallCollision);
                    }

                    // Unlike floor and ceiling, the wall contact and collisionInfo are recorded
                    // even when movement could not apply.
                    if (collisionInfo.Hit == null)
                        collisionInfo = tempLeftWallCollision;
                    physicsBody->OnLeftWall = true;
                }
            }
            else if (canApplyMovement)
                physicsBody->OnLeaveLeftWall(frame);

            //Set right wall collision
            if (snapToRightWall)
            {
                //Check if the player is not already grounded or if the ground is a valid ground and the right wall collision is close to it
                bool isValidWall = false;

                if (!physicsBody->Grounded)
                {
                    isValidWall = true;
                }
                else if (!PhysicsUtils.IsValidGround(tempRightWallCollision.Hit.Value.Normal, physicsData) &&
                         MathUtils.TruncFP(tempRightWallCollision.Hit.Value.Point.X) >=
                         MathUtils.TruncFP(ecbCenter.X - ECBHorizontalDetectionOffset))
                {
                    isValidWall = true;
                }
                if (isValidWall)
                {
                    //Frame correction
                    if (physicsBody->CorrectionEnabled)
                    {
                        if (!wallCorrectionSet)
                        {
                            transform->Position.X += tempRightWallCollision.Hit.Value.Point.X - ecbRight.X;
                        }
                    }

                    //Game Frame updates
                    if (canApplyMovement)
                    {
                        physicsBody->OnTouchRightWall(frame, tempRightWallCollision);
                    }

                    if (collisionInfo.Hit == null)
                        collisionInfo = tempRightWallCollision;
                    physicsBody->OnRightWall = true;
                }
            }
            else if (canApplyMovement)
                physicsBody->OnLeaveRightWall(frame);

            // Bounce uses the first contact found, in this order: movement cast, floor, ceiling,
            // left wall, right wall. Restitution starts from PhysicsData and is combined with the
            // hit collider's material when it has one.
            if (physicsBody->BounceEnabled && collisionInfo.Hit != null)
            {
                FP finalRestitution = physicsData.Restitution;
                if (EntityUtils.TryGetPhysicsCollider(frame, collisionInfo.Hit.Value.Entity, out var physicsCollider) && frame.TryFindAsset(physicsCollider->Material, out PhysicsMaterial hitCollisionMaterial))
                {
                    finalRestitution = PhysicsUtils.GetCombinedPhysicsValue(finalRestitution, hitCollisionMaterial.Restitution, hitCollisionMaterial.RestitutionCombineFunction);
                }
                FPVector2 reflectionNormal = collisionInfo.Hit.Value.Normal;
                
                // The reflection is based on the direction of this frame's velocity after slide
                // corrections. Its length is scaled by speed × restitution.
                FPVector2 reflectionDir = MathUtils.ReflectAway(finalVelocity.Normalized, reflectionNormal);
                FPVector2 reflectionVelocity = reflectionDir * finalVelocity.Magnitude * finalRestitution;
                
                //Let's check if the velocity is going in the opposite direction of the hit normal.
                //If it was moving parallel or in the same direction there is really no point in doing the collision calculation
                //If the incoming angle is not greater than 90 degrees and trigger a new bounce velocity...
                //OR if the very small angle of the incoming velocity results in a very small bounce velocity
                //Example: Sonic running up slopes very fast, like a speed tunnel 
                //then apply the bounce like a thin platform

                bool applyStandardBounce = false;
                // A bounce needs the body to move into the surface (dot ≤ -0.2) and the reflection
                // to leave it (dot ≥ 0.2). Solid walls always bounce. Other surfaces bounce only
                // if the reflected speed reaches MinMagnitudeForBounce; weaker reflections fall
                // through to the landing case.
                if (FPVector2.Dot(finalVelocity.Normalized, reflectionNormal) <= -FP._0_20 &&
                    FPVector2.Dot(reflectionVelocity.Normalized, reflectionNormal) >= FP._0_20)
                {
                    if (PhysicsUtils.IsValidWall(reflectionNormal, physicsData, false) &&
                        !PhysicsUtils.IsThinPlatformLayer(frame, collisionInfo.HitLayer))
                    {
                        //We do not want to double bounce on left/right walls
                        physicsBody->BounceNormal = reflectionNormal;
                        physicsBody->Bounce(frame, finalRestitution, collisionInfo);
                    }
                    else if (reflectionVelocity.Magnitude >= physicsData.MinMagnitudeForBounce)
                    {
                        // Floors, ceilings and thin platforms reach this branch when their
                        // reflected speed is high enough.
                        physicsBody->BounceNormal = reflectionNormal;
                        physicsBody->Bounce(frame, finalRestitution, collisionInfo);
                    }
                    else
                    {
                        applyStandardBounce = true;
                    }
                }

                // A bounce too weak to rebound becomes a landing, but only when not moving upward
                // and the normal is valid ground. OnTouchFloor is told it comes from a bounce.
                if (applyStandardBounce && finalVelocity.Y <= 0 && PhysicsUtils.IsValidGround(reflectionNormal, physicsData))
                {
                    physicsBody->BounceNormal = reflectionNormal;
                    physicsBody->OnTouchFloor(frame, transform, collisionInfo, true);
                }
            }
            else
            {
                // No bounce setting or no contact clears the stored bounce normal every frame.
                physicsBody->BounceNormal = FPVector2.Zero;
            }
            
            //Check for wall jumps
            if (EntityUtils.TryGetJump(frame, entity, out var jump))
                WallJumpChecks(frame, entity, physicsData, physicsBody, jump, transform, gameEntity->FacingDirection, defaultLayerMask);
            
            // External velocity is used once, inside GetTotalVelocity above, and is cleared here
            // after each move.
            physicsBody->ExternalVelocity = FPVector2.Zero;

            // The saved center is what the next frame's floor/ceiling and wall decisions measure
            // distances from. GlobalVelocity keeps the slide-adjusted velocity, not a bounce
            // result.
            physicsBody->ECB.PreviousGlobalCenter = physicsBody->ECB.GlobalCenter(transform);
            physicsBody->GlobalVelocity = finalVelocity;
        }

        #region Helper Checks

        /// <summary>
        /// Moves an entity instantly without collision. clearRelativeMovement makes
        /// PreviousPosition equal the new position, so riders computing a carry offset from this
        /// entity see no jump. The flag makes the next Update set Teleported for one frame.
        /// Entities without a Transform are left alone.
        /// </summary>
        public static unsafe void TeleportEntity(Frame frame, EntityRef entity, FPVector2 newPosition,
            bool clearRelativeMovement = true)
        {
            if (EntityUtils.TryGetTransform(frame, entity, out var transform))
            {
                transform->Position = newPosition;

                if (EntityUtils.TryGetMovable(frame, entity, out var movable, false))
                {
                    if (clearRelativeMovement)
                    {
                        movable->PreviousPosition = newPosition;
                    }
                    movable->TeleportedFlag = true;
                }
            }
        }
        
        //Move an entity towards a position constrained by collision
        public static unsafe void MoveEntity(Frame frame, EntityRef entity, FPVector2 newPosition, FPVector2 referencePoint, bool ignoreThinPlatforms=true)
        {
            if (!EntityUtils.TryGetTransform(frame, entity, out var transform) ||
                !EntityUtils.TryGetPhysicsBody(frame, entity, out var physicsBody)) return;
            
            int floorLayerMask = PhysicsUtils.GetFloorLayerMask(frame, ignoreThinPlatforms);
            
            //Check for collision in the direction we want to move
            LinecastHitInfo collision = ComplexLinecast(frame, entity, referencePoint, newPosition,
                referencePoint, floorLayerMask, !ignoreThinPlatforms, physicsBody, transform);

            if (collision.Hit != null)
            {
                TeleportEntity(frame, entity, collision.Hit.Value.Point, true);
            }
            else
            {
                TeleportEntity(frame, entity, newPosition, true);
            }
        }

        /// <summary>
        /// Returns at most one hit from a full linecast. Hits are sorted by distance to
        /// referencePoint. Hits with a near-parallel surface, hits on the entity itself, and hits
        /// behind referencePoint along the cast are dropped. When predictThinPlatformCorrection is
        /// true, physicsBody and transform must be non-null, because they are then dereferenced.
        /// </summary>
        public static unsafe LinecastHitInfo ComplexLinecast(Frame frame, EntityRef entity, FPVector2 startPoint, FPVector2 endPoint, FPVector2 referencePoint, int layerMask, bool predictThinPlatformCorrection=false, PhysicsBody* physicsBody=null, Transform2D* transform=null)
        {
            LinecastHitInfo collision = new LinecastHitInfo();
            
            // -1 marks "no distance measured"; callers only treat non-negative values as a contact
            // distance.
            collision.DistanceToIntersect = -1; //initialize to something to be safe
            
            // layerMask decides which layers can be hit at all, for example whether thin platforms
            // are included.
            HitCollection allHits = frame.Physics2D.LinecastAll(startPoint, endPoint, layerMask);
                        
            //Sort by proximity to the collider
            allHits.Sort(referencePoint);

            FPVector2 directionToEnd = (endPoint - referencePoint).Normalized;
            Hit hit = new Hit();
            bool hitSet = false;
            // The loop walks from the end of the sorted list to the start and overwrites hit each
            // time a hit is accepted, so the accepted hit with the lowest sorted index is kept.
            for (int i = allHits.Count - 1; i >= 0; i--)
            {
                //If greater than 90 degree angle of collision (perpendicular), skip this hit
                if (FPMath.Abs(FPVector2.Cross(directionToEnd, allHits[i].Normal)) > PerpendicularCollisionCrossValue) continue;
                
                // EntityRef.None disables the self check, so every hit is eligible.
                if (entity != EntityRef.None)
                {
                    if (entity == allHits[i].Entity)
                    {
                        //Making sure collisions don't hit our player
                        continue;
                    }
                }
                
                //The dot product is a measure of how perpendicular 2 directions are. We want to check against the direction
                //We are moving here
                FPVector2 directionToPoint = (allHits[i].Point - referencePoint).Normalized;
                // Keeps only hits at or ahead of referencePoint along the cast direction, with a
                // dot product of zero or more.
                if (FPVector2.Dot(directionToEnd, directionToPoint) >= 0)
                {
                    //Attempt to see whether we are moving to go to a floor
                    if (!predictThinPlatformCorrection || !PhysicsUtils.TryGetCollisionLayer(frame, allHits[i], out int hitLayer) ||
                        !PhysicsUtils.IsThinPlatformLayer(frame, hitLayer) ||
                        !(MathUtils.TruncFP(physicsBody->ECB.GlobalBottom(transform).Y) < MathUtils.TruncFP(allHits[i].Point.Y)))
                    {
                        // Reached unless thin-platform prediction is on and the hit is a thin
                        // platform whose point is above the ECB bottom. Such a platform is passed
                        // through, so a body below it can rise through it.
                        hit = allHits[i];
                        hitSet = true;
                    }
                }
            }

            // With no accepted hit, Hit stays null and callers treat the cast as clear.
            if (hitSet)
            {
                collision.Hit = hit;

                // hitLayer is used for thin platform handling
                if (PhysicsUtils.TryGetCollisionLayer(frame, hit, out collision.HitLayer))
                {
                    // Moving flat or downward (direction Y < 0.01) onto a thin platform at or
                    // below the ECB bottom forces a stand. MoveAndCollide then places the body on
                    // the hit point.
                    if (predictThinPlatformCorrection && directionToEnd.Y < FP._0_01 &&
                        PhysicsUtils.IsThinPlatformLayer(frame, collision.HitLayer) &&
                        MathUtils.TruncFP(physicsBody->ECB.GlobalBottom(transform).Y) >=
                        MathUtils.TruncFP(collision.Hit.Value.Point.Y))
                    {
                        collision.ForceStandOnThinPlatform = true;
                    }
                }
            }
            return collision;
        }
        
        /// <summary>
        /// Probes across the ground normal at the predicted next position, from one normal length
        /// above to one below. A missing hit, or a hit that is not valid ground, means the next
        /// step would leave the ledge.
        /// </summary>
        private unsafe bool IsOnLedge(Frame frame, FP deltaTime, EntityRef entity, Transform2D* transform, FPVector2 frameVelocity, FPVector2 groundNormal, PhysicsData physicsData, int floorLayerMask)
        {
            // This is the transform position itself, not an ECB point.
            FPVector2 topPadding = new FPVector2(transform->Position.X, transform->Position.Y);
            FPVector2 ledgeCheckA = topPadding + groundNormal + frameVelocity * deltaTime;
            FPVector2 ledgeCheckB = topPadding - groundNormal + frameVelocity * deltaTime;

            // A zero ground normal gives a zero-length cast, which leaves the result to whatever
            // the engine returns for a degenerate line.
            LinecastHitInfo collision = ComplexLinecast(frame, entity, ledgeCheckA, ledgeCheckB, ledgeCheckA, floorLayerMask);

            if (collision.Hit != null)
            {
                //Ledge detection
                if (!PhysicsUtils.IsValidGround(collision.Hit.Value.Normal, physicsData))
                {
                    return true;
                }

                return false;
            }

            // Nothing under the predicted position counts as being on a ledge.
            return true;
        }
        
        /// <summary>
        /// Looks for valid ground at shrinking fractions of this frame's displacement and teleports
        /// to the first valid hit. For example, a displacement of (0.8,0) probes at 0.4, 0.2, 0.1
        /// and 0.05. If all four fail the position is unchanged.
        /// </summary>
        private unsafe void MoveToClosestLedge(Frame frame, FP deltaTime, EntityRef entity, Transform2D* transform, FPVector2 frameVelocity, FPVector2 groundNormal, PhysicsData physicsData, int floorLayerMask)
        {
            // Halved before the first probe, so the full displacement itself is never tested again
            // here.
            FPVector2 unit = frameVelocity * deltaTime;
            for (int i = 0; i < 4; i++)
            {
                unit *= FP._0_50;
                FPVector2 ledgeCheckRight = transform->Position + groundNormal + unit;
                FPVector2 ledgeCheckLeft = transform->Position - groundNormal + unit;
                
                LinecastHitInfo collision = ComplexLinecast(frame, entity, ledgeCheckRight, ledgeCheckLeft, ledgeCheckRight, floorLayerMask);
                //Collision correction
                if (collision.Hit != null && PhysicsUtils.IsValidGround(collision.Hit.Value.Normal, physicsData))
                {
                    // Teleporting clears relative movement and sets the teleport flag, so the next
                    // Update reports Teleported for this body.
                    TeleportEntity(frame, entity, collision.Hit.Value.Point, true);
                    return;
                }
            }
        }

        //These are all the sensor checks
        private unsafe LinecastHitInfo CheckCollisionFromCenter(Frame frame, FP deltaTime, EntityRef entity, PhysicsBody* physicsBody, Transform2D* transform, FPVector2 frameVelocity, int layerMask, bool predictThinPlatformCorrection)
        {
            // Casts along this frame's full displacement from the ECB center.
            FPVector2 ecbCenter = physicsBody->ECB.GlobalCenter(transform);
            FPVector2 startPoint = ecbCenter;
            FPVector2 endPoint = ecbCenter + frameVelocity * deltaTime;
            LinecastHitInfo hitInfo = ComplexLinecast(frame, entity, startPoint, endPoint, startPoint, layerMask, predictThinPlatformCorrection, physicsBody, transform);

            if (hitInfo.Hit != null)
            {
                Hit hit = hitInfo.Hit.Value;
                // Intersects is decided from the path's end point relative to the hit surface. A
                // hit that does not intersect instead records how far the end point stays from the
                // hit.
                hitInfo.Intersects = PhysicsUtils.LinecastIntersectsSurface(hit.Point, endPoint, hit.Normal);
                if (!hitInfo.Intersects)
                {
                    hitInfo.DistanceToIntersect = FPVector2.Distance(endPoint, hit.Point);
                }
            }

            return hitInfo;
        }

        /// <summary>
        /// Casts from just below the ECB top to its bottom. The hit is chosen relative to a point
        /// 0.75 ECB heights above the position while grounded, otherwise relative to the start. A
        /// grounded body at rest, or one forced to snap, searches 0.5 further down.
        /// </summary>
        private unsafe LinecastHitInfo CheckFloorCollision(Frame frame, EntityRef entity, PhysicsBody* physicsBody, Transform2D* transform, FPVector2 startPoint, FPVector2 endPoint, int layerMask)
        {
            //Forgiveness for the linecast start position
            startPoint.Y -= ECBLinecastStartOffset;

            // For example, with the ECB bottom at Y 0 while grounded and still, the cast reaches
            // -0.5. A hit at -0.3 does not intersect, but it measures 0.3, within the 0.5 range
            // used above, so the body snaps down by 0.3.
            FP groundingForgiveness = 0;
            if ((physicsBody->Grounded && physicsBody->GetTotalVelocity(frame).Y == (FP) 0) || physicsBody->ForceSnapToGround)
            {
                groundingForgiveness = FP._0_50;
            }
            endPoint.Y -= groundingForgiveness;
            FPVector2 extraRange = transform->Position;
            extraRange.Y += physicsBody->ECB.Size().Y * (FP._0_50 + FP._0_25);
            FPVector2 startingEndPoint = physicsBody->Grounded ? extraRange : startPoint;

            LinecastHitInfo hitInfo = ComplexLinecast(frame, entity, startPoint, endPoint, startingEndPoint, layerMask);
            // The forgiveness is removed again, so the intersection test below compares against
            // the real ECB bottom.
            endPoint.Y += groundingForgiveness;

            if (hitInfo.Hit != null)
            {
                Hit hit = hitInfo.Hit.Value;
                // The floor intersects when the ECB bottom is at or below the hit. Otherwise the
                // distance is only measured when forced to snap, grounded, or falling, so a body
                // rising toward a floor above it never gets a contact distance.
                if (endPoint.Y <= hit.Point.Y)
                {
                    hitInfo.Intersects = true;
                }
                else if (physicsBody->ForceSnapToGround ||
                         ((physicsBody->Grounded) || (!physicsBody->Grounded && physicsBody->GetVelocity().Y < 0)))
                {
                    hitInfo.DistanceToIntersect = FPMath.Abs(endPoint.Y - hit.Point.Y);
                }
            }

            return hitInfo;
        }

        /// <summary>
        /// Mirror of the floor sensor, upward. It starts just above the ECB bottom and ends at the
        /// top, extended 0.75 when already on a ceiling and moving up. While on a ceiling the hit
        /// is chosen relative to 0.75 ECB heights below the top.
        /// </summary>
        private unsafe LinecastHitInfo CheckCeilingCollision(Frame frame, EntityRef entity, PhysicsBody* physicsBody, Transform2D* transform, FPVector2 startPoint, FPVector2 endPoint, int layerMask)
        {
            //Forgiveness for the linecast start position
            startPoint.Y += ECBLinecastStartOffset;

            FP fallingForgiveness = physicsBody->OnCeiling && physicsBody->GetTotalVelocity(frame).Y > (FP) 0 ? FP._0_50 + FP._0_25 : 0;
            FPVector2 extraRange = endPoint;
            extraRange.Y -= physicsBody->ECB.Size().Y * (FP._0_50 + FP._0_25);
            endPoint.Y += fallingForgiveness;
            // Measured from the ECB top before the extension is added.
            FPVector2 startingEndPoint = physicsBody->OnCeiling ? extraRange : startPoint; 

            LinecastHitInfo hitInfo = ComplexLinecast(frame, entity, startPoint, endPoint, startingEndPoint, layerMask);
            endPoint.Y -= fallingForgiveness;

            if (hitInfo.Hit != null)
            {
                Hit hit = hitInfo.Hit.Value;

                // The ceiling intersects when the ECB top is at or above the hit. A distance is
                // only measured while on a ceiling or airborne, and only when Y velocity is zero
                // or upward.
                if (endPoint.Y >= hit.Point.Y)
                {
                    hitInfo.Intersects = true;
                }
                else if (physicsBody->OnCeiling || !physicsBody->Grounded)
                {
                    if (physicsBody->GetVelocity().Y >= 0)
                    {
                        hitInfo.DistanceToIntersect = FPMath.Abs(endPoint.Y - hit.Point.Y);
                    }
                }
            }

            return hitInfo;
        }

        /// <summary>
        /// Starts just inside the ECB right point and ends 0.2 past the left point, so walls
        /// slightly beyond the ECB are still found.
        /// </summary>
        private unsafe LinecastHitInfo CheckLeftWallCollision(Frame frame, EntityRef entity, PhysicsBody* physicsBody, Transform2D* transform, FPVector2 startPoint, FPVector2 endPoint, int layerMask)
        {
            //Forgiveness for the linecast start position
            startPoint.X -= ECBLinecastStartOffset;

            FP extraCollectDistance = -FP._0_20;
            endPoint.X += extraCollectDistance;
            LinecastHitInfo hitInfo = ComplexLinecast(frame, entity, startPoint, endPoint, startPoint, layerMask);
            // The extension is removed before the intersection test, so it is judged against the
            // real left point.
            endPoint.X -= extraCollectDistance;

            if (hitInfo.Hit != null)
            {
                Hit hit = hitInfo.Hit.Value;
                // Intersects when the ECB left point is at or left of the wall hit. A distance is
                // only measured with SnapToWall, or while already on the left wall and moving
                // left.
                if (endPoint.X <= hit.Point.X)
                {
                    hitInfo.Intersects = true;
                }
                else if (physicsBody->SnapToWall || (physicsBody->OnLeftWall && physicsBody->GetVelocity().X < 0))
                {
                    hitInfo.DistanceToIntersect = FPMath.Abs(endPoint.X - hit.Point.X);
                }
            }

            return hitInfo;
        }

        /// <summary>
        /// Mirror of the left sensor: it starts just inside the left point, ends 0.2 past the right
        /// point, and measures a distance with SnapToWall or while on the right wall moving right.
        /// </summary>
        private unsafe LinecastHitInfo CheckRightWallCollision(Frame frame, EntityRef entity, PhysicsBody* physicsBody, Transform2D* transform, FPVector2 startPoint, FPVector2 endPoint, int layerMask)
        {
            //Forgiveness for the linecast start position
            startPoint.X += ECBLinecastStartOffset;

            FP extraCollectDistance = FP._0_20;
            endPoint.X += extraCollectDistance;
            LinecastHitInfo hitInfo = ComplexLinecast(frame, entity, startPoint, endPoint, startPoint, layerMask);
            endPoint.X -= extraCollectDistance;

            if (hitInfo.Hit != null)
            {
                Hit hit = hitInfo.Hit.Value;
                if (endPoint.X >= hit.Point.X)
                {
                    hitInfo.Intersects = true;
                }
                else if (physicsBody->SnapToWall || (physicsBody->OnRightWall && physicsBody->GetVelocity().X > 0))
                {
                    hitInfo.DistanceToIntersect = FPMath.Abs(endPoint.X - hit.Point.X);
                }
            }

            return hitInfo;
        }

        /// <summary>
        /// Sets the jump component's front and back wall flags from two horizontal casts at the ECB
        /// center height, each reaching 0.2 beyond the ECB side. IsValidWall is called with true
        /// here, unlike the collision sensors, which pass false.
        /// </summary>
        private unsafe void WallJumpChecks(Frame frame, EntityRef entity, PhysicsData physicsData, PhysicsBody* physicsBody, Jump* jump, Transform2D* transform, int facingDirection, int defaultLayerMask)
        {

            LinecastHitInfo frontHitInfo = new LinecastHitInfo();

            FPVector2 startPoint = FPVector2.Zero;
            FPVector2 endPoint = FPVector2.Zero;
            FP offset = FP._0_20;
            FP backwardflip = FP._0_20;

            // A facingDirection of 1 treats right as front; any other value treats left as front.
            if (facingDirection == 1)
            {
                offset = physicsBody->ECB.GlobalRight(transform).X + offset;
                backwardflip = physicsBody->ECB.GlobalLeft(transform).X - backwardflip;
            }
            else
            {
                offset = physicsBody->ECB.GlobalLeft(transform).X - offset;
                backwardflip = physicsBody->ECB.GlobalRight(transform).X + backwardflip;
            }

            FPVector2 ecbCenter = physicsBody->ECB.GlobalCenter(transform);
            // Both flags are reset every call, so they only reflect walls found this frame.
            jump->TouchingFrontWall = false;
            jump->TouchingBackWall = false;

            startPoint = ecbCenter;
            endPoint = new FPVector2(offset, ecbCenter.Y);
            // This uses the engine linecast directly, not ComplexLinecast, so there is no self
            // filter, no direction filter and no perpendicular filter.
            frontHitInfo.Hit = frame.Physics2D.Linecast(startPoint, endPoint, defaultLayerMask);
            if (frontHitInfo.Hit != null && PhysicsUtils.IsValidWall(frontHitInfo.Hit.Value.Normal, physicsData, true))
            {
                jump->TouchingFrontWall = true;
            }

            // The start point is reused; only the end moves to the back side.
            endPoint = new FPVector2(backwardflip, ecbCenter.Y);
            frontHitInfo.Hit = frame.Physics2D.Linecast(startPoint, endPoint, defaultLayerMask);
            if (frontHitInfo.Hit != null && PhysicsUtils.IsValidWall(frontHitInfo.Hit.Value.Normal, physicsData, true))
            {
                jump->TouchingBackWall = true;
            }
        }

        /// <summary>
        /// Collects one grab request per eligible body, keeps them sorted by squared distance to
        /// the edge, then grants them nearest first. When several bodies reach for the same edge,
        /// the closest one gets it. Bodies without an EdgeGrab, or whose EdgeGrab is inactive, are
        /// skipped.
        /// </summary>
        private unsafe void CheckEdgeGrabs(Frame frame, List<PhysicsBodyEntity> activeBodies)
        {
            List<EdgeGrabRequest> edgeGrabRequests = new List<EdgeGrabRequest>();
            for (int i = 0; i < activeBodies.Count; i++)
            {
                PhysicsBodyEntity bodyEntity = activeBodies[i];

                // Without a GameEntityData asset the threshold stays 0, so the stick-direction
                // rule in the edge checks never applies.
                FP framesToIgnoreEdgeGrab = 0;
                if (frame.TryFindAsset(bodyEntity.GameEntity->GameEntityData, out GameEntityData gameEntityData))
                    framesToIgnoreEdgeGrab = gameEntityData.FramesToIgnoreEdgeGrab;
                
                if (EntityUtils.TryGetEdgeGrab(frame, bodyEntity.Entity, out var edgeGrab))
                {
                    if (edgeGrab->Active)
                    {
                        // While the cooldown runs it only ticks down, and no grab can happen until
                        // a later frame.
                        if (!FrameCountUtils.IsFrameCountDownComplete(edgeGrab->EdgeGrabCooldown))
                        {
                            edgeGrab->EdgeGrabCooldown = FrameCountUtils.UpdateFrameCountdown(frame, edgeGrab->EdgeGrabCooldown);
                        }
                        else
                        {
                            // A continue inside this switch moves on to the next body. OnGoingUp
                            // needs total Y velocity at least GrabConditionVelocity, OnGoingDown
                            // needs at most that value, and None never grabs.
                            switch (edgeGrab->EdgeGrabCondition)
                            {
                                case EdgeGrabCondition.OnGoingUp:
                                {
                                    if (bodyEntity.PhysicsBody->GetTotalVelocity(frame).Y < edgeGrab->GrabConditionVelocity)
                                        continue;
                                    break;
                                }
                                case EdgeGrabCondition.OnGoingDown:
                                {
                                    if (bodyEntity.PhysicsBody->GetTotalVelocity(frame).Y > edgeGrab->GrabConditionVelocity)
                                        continue;
                                    break;
                                }
                                case EdgeGrabCondition.None:
                                    continue;
                            }
                            
                            FP horizontalValue = 0;
                            if (EntityUtils.TryGetInputBuffer(frame, bodyEntity.Entity, out var inputBuffer))
                            {
                                // Holding the stick downward cancels grabbing for this frame.
                                // Bodies without an input buffer use a horizontal value of 0,
                                // which passes the direction rule.
                                if (inputBuffer->CurrentLeftStickY < 0)
                                {
                                    continue;
                                }
                                horizontalValue = inputBuffer->NormalizedLeftStickX(frame);
                            }

                            EdgeGrabRequest edgeGrabRequest = new EdgeGrabRequest();

                            bool foundEdgeGrab = false;
                            // The simple check tests only the current rectangle. The interpolated
                            // check covers the area swept between the previous and current
                            // rectangles, so fast bodies do not skip past an edge.
                            if (!edgeGrab->Interpolate)
                            {
                                foundEdgeGrab = SimpleEdgeCheck(frame, bodyEntity, edgeGrab, horizontalValue, framesToIgnoreEdgeGrab, out edgeGrabRequest);
                            }
                            else
                            {
                                foundEdgeGrab = InterpolatedEdgeCheck(frame, bodyEntity, edgeGrab, horizontalValue, framesToIgnoreEdgeGrab, out edgeGrabRequest);
                            }
                            
                            if (foundEdgeGrab)
                            {
                                bool inserted = false;
                                // Inserts before the first request that is strictly farther away,
                                // so equal distances keep arrival order.
                                for (int index = 0; index < edgeGrabRequests.Count; index++)
                                {
                                    if (edgeGrabRequest.Distance < edgeGrabRequests[index].Distance)
                                    {
                                        edgeGrabRequests.Insert(index, edgeGrabRequest);
                                        inserted = true;
                                        break;
                                    }
                                }

                                if (!inserted)
                                {
                                    edgeGrabRequests.Add(edgeGrabRequest);
                                }
                            }
                        }
                    }
                }
            }
            
            // GrabbedEntity is read when each request is processed. An edge taken by a closer
            // request earlier in this loop can therefore reject later ones, provided StartEdgeGrab
            // marks it.
            for (int i = 0; i < edgeGrabRequests.Count; i++)
            {
                EdgeGrabRequest request = edgeGrabRequests[i];
                //At this point just grab whatever
                if (request.Edge->GrabbedEntity == EntityRef.None)
                {
                    request.Grabber->StartEdgeGrab(frame, request);
                }
            }
        }

        /// <summary>
        /// Tests edges against the grab rectangle in world space and returns the first one that
        /// qualifies, in filter order rather than by distance. The out request is only meaningful
        /// when true is returned.
        /// </summary>
        private unsafe bool SimpleEdgeCheck(Frame frame, PhysicsBodyEntity bodyEntity, EdgeGrab* edgeGrab, FP leftStickXValue, FP framesToIgnoreEdge, out EdgeGrabRequest edgeGrabRequest)
        {
            edgeGrabRequest = new EdgeGrabRequest();
            
                SimpleAABB edgeCheckRect = edgeGrab->CurrentRect;
                //Mirror the AABB when facing left
                if (bodyEntity.GameEntity->FacingDirection == -1)
                {
                    // Facing left mirrors the rectangle by negating and swapping the X bounds. For
                    // example, X from 0.5 to 1.5 becomes -1.5 to -0.5.
                    edgeCheckRect.TopLeft.X = -edgeGrab->CurrentRect.BottomRight.X;
                    edgeCheckRect.BottomRight.X = -edgeGrab->CurrentRect.TopLeft.X;
                }
                // The rectangle is scaled before it is translated, so Scale acts around the
                // entity's position.
                edgeCheckRect.TopLeft *= bodyEntity.GameEntity->Scale;
                edgeCheckRect.BottomRight *= bodyEntity.GameEntity->Scale;
                edgeCheckRect.TopLeft += bodyEntity.Transform->Position;
                edgeCheckRect.BottomRight += bodyEntity.Transform->Position;
                
                frame.Events.DrawDebugAABB(edgeCheckRect, ColorRGBA.Red);
                
                var stageEdgeFilter = frame.Filter<StageEdge, Transform2D>();
                while (stageEdgeFilter.NextUnsafe(out var stageEdgeEntity, out var stageEdge, out var stageEdgeTransform))
                {
                    // Edges that are inactive or already held by someone are never candidates.
                    if (!stageEdge->Active || stageEdge->GrabbedEntity != EntityRef.None)
                    {
                        continue;
                    }
                    
                    if (!edgeCheckRect.Inside(stageEdgeTransform->Position))
                    {
                        continue;
                    }
                    
                    // Early in a jump, while FramesInAir is below the threshold, a sideways stick
                    // only allows edges on the held side. A stick at 0 allows either side.
                    if (bodyEntity.PhysicsBody->FramesInAir < framesToIgnoreEdge) //Grounded counts as frames in air of 0
                    {
                        
                        FP directionToEdgeEntity = FPMath.Sign(stageEdgeTransform->Position.X - bodyEntity.Transform->Position.X);
                        FP directionToJump = FPMath.Sign(leftStickXValue);
                        
                        if (leftStickXValue != 0 && directionToJump != directionToEdgeEntity)
                        {
                            continue;
                        }
                    }
                    
                    // Squared distance is enough for the ordering done in CheckEdgeGrabs.
                    FP distance = FPVector2.DistanceSquared(bodyEntity.Transform->Position, stageEdgeTransform->Position);
                    edgeGrabRequest = new EdgeGrabRequest(bodyEntity.Entity, edgeGrab, stageEdgeEntity, stageEdge, distance);
                    return true;
                }
                return false;
        }

        /// <summary>
        /// Builds a polygon covering the previous and current grab rectangles, both mirrored,
        /// scaled and placed like the simple check. It then runs an even-odd point-in-polygon test
        /// for each free active edge. As in the simple check, the first qualifying edge in filter
        /// order is returned.
        /// </summary>
        private unsafe bool InterpolatedEdgeCheck(Frame frame, PhysicsBodyEntity bodyEntity, EdgeGrab* edgeGrab, FP leftStickXValue, FP framesToIgnoreEdge, out EdgeGrabRequest edgeGrabRequest)
        {
            edgeGrabRequest = new EdgeGrabRequest();
            
                // Both rectangles are placed at the current position; only their local shapes
                // differ between frames.
                SimpleAABB prevAABB = edgeGrab->PreviousRect;
                //Mirror the AABB when facing left
                if (bodyEntity.GameEntity->FacingDirection == -1)
                {
                    prevAABB.TopLeft.X = -edgeGrab->PreviousRect.BottomRight.X;
                    prevAABB.BottomRight.X = -edgeGrab->PreviousRect.TopLeft.X;
                }
                prevAABB.TopLeft *= bodyEntity.GameEntity->Scale;
                prevAABB.BottomRight *= bodyEntity.GameEntity->Scale;
                prevAABB.TopLeft += bodyEntity.Transform->Position;
                prevAABB.BottomRight += bodyEntity.Transform->Position;
                
                
                SimpleAABB edgeCheckRect = edgeGrab->CurrentRect;
                //Mirror the AABB when facing left
                if (bodyEntity.GameEntity->FacingDirection == -1)
                {
                    edgeCheckRect.TopLeft.X = -edgeGrab->CurrentRect.BottomRight.X;
                    edgeCheckRect.BottomRight.X = -edgeGrab->CurrentRect.TopLeft.X;
                }
                edgeCheckRect.TopLeft *= bodyEntity.GameEntity->Scale;
                edgeCheckRect.BottomRight *= bodyEntity.GameEntity->Scale;
                edgeCheckRect.TopLeft += bodyEntity.Transform->Position;
                edgeCheckRect.BottomRight += bodyEntity.Transform->Position;
                
                List<PolygonVertex> polygonVertices = new List<PolygonVertex>();
        
                // The box spanning both rectangles. Its corners decide which rectangle corners can
                // be hull vertices, and its center is the pivot for ordering them.
                FP xMax = FPMath.Max(edgeCheckRect.BottomRight.X, prevAABB.BottomRight.X);
                FP xMin = FPMath.Min(edgeCheckRect.TopLeft.X, prevAABB.TopLeft.X);
                FP yMax = FPMath.Max(edgeCheckRect.TopLeft.Y, prevAABB.TopLeft.Y);
                FP yMin = FPMath.Min(edgeCheckRect.BottomRight.Y, prevAABB.BottomRight.Y);
                
    
                FPVector2 perimeterTopLeft = new FPVector2(xMin, yMax);
                FPVector2 perimeterBottomRight = new FPVector2(xMax, yMin);
    
                FPVector2 perimeterCenter = new FPVector2((perimeterTopLeft.X + perimeterBottomRight.X)/2, (perimeterTopLeft.Y + perimeterBottomRight.Y)/2);
                
                // Each of the eight corners is kept only when IntersectsExclusive against the
                // combined box returns false, so corners reported inside the box are left out of
                // the polygon.
                if (!MathUtils.IntersectsExclusive(perimeterTopLeft, perimeterBottomRight, prevAABB.TopLeft))
                {
                    polygonVertices.Add(new PolygonVertex{position = prevAABB.TopLeft, angle = MathUtils.AngleBetweenPoints(prevAABB.TopLeft, perimeterCenter)});
                }
                if (!MathUtils.IntersectsExclusive(perimeterTopLeft, perimeterBottomRight, prevAABB.TopRight))
                {
                    polygonVertices.Add(new PolygonVertex{position = prevAABB.TopRight, angle = MathUtils.AngleBetweenPoints(prevAABB.TopRight, perimeterCenter)});
                }
                if (!MathUtils.IntersectsExclusive(perimeterTopLeft, perimeterBottomRight, prevAABB.BottomRight))
                {
                    polygonVertices.Add(new PolygonVertex{position = prevAABB.BottomRight, angle = MathUtils.AngleBetweenPoints(prevAABB.BottomRight, perimeterCenter)});
                }
                if (!MathUtils.IntersectsExclusive(perimeterTopLeft, perimeterBottomRight, prevAABB.BottomLeft))
                {
                    polygonVertices.Add(new PolygonVertex{position = prevAABB.BottomLeft, angle = MathUtils.AngleBetweenPoints(prevAABB.BottomLeft, perimeterCenter)});
                }
                if (!MathUtils.IntersectsExclusive(perimeterTopLeft, perimeterBottomRight, edgeCheckRect.TopLeft))
                {
                    polygonVertices.Add(new PolygonVertex {position = edgeCheckRect.TopLeft, angle = MathUtils.AngleBetweenPoints(edgeCheckRect.TopLeft, perimeterCenter)});
                }
                if (!MathUtils.IntersectsExclusive(perimeterTopLeft, perimeterBottomRight, edgeCheckRect.TopRight))
                {
                    polygonVertices.Add(new PolygonVertex{position = edgeCheckRect.TopRight, angle = MathUtils.AngleBetweenPoints(edgeCheckRect.TopRight, perimeterCenter)});
                }
                if (!MathUtils.IntersectsExclusive(perimeterTopLeft, perimeterBottomRight, edgeCheckRect.BottomRight))
                {
                    polygonVertices.Add(new PolygonVertex{position = edgeCheckRect.BottomRight, angle = MathUtils.AngleBetweenPoints(edgeCheckRect.BottomRight, perimeterCenter)});
                }
                if (!MathUtils.IntersectsExclusive(perimeterTopLeft, perimeterBottomRight, edgeCheckRect.BottomLeft))
                {
                    polygonVertices.Add(new PolygonVertex{position = edgeCheckRect.BottomLeft, angle = MathUtils.AngleBetweenPoints(edgeCheckRect.BottomLeft, perimeterCenter)});
                }
                
                //Sort counterclockwise by angle
                polygonVertices.Sort((PolygonVertex a, PolygonVertex b) => a.angle.CompareTo(b.angle));
                
                //Draw out polygon vertices
                if (frame.RuntimeConfig.IsEditor)
                {
                    // Editor-only debug drawing; it does not affect the result.
                    for (int j = 0; j < polygonVertices.Count; j++)
                    {
                        var polyA = polygonVertices[j].position;
                        var polyB = polygonVertices[(j + 1) % polygonVertices.Count].position;
                        frame.Events.DrawDebugLine(polyA, polyB, ColorRGBA.Cyan);
                        frame.Events.DrawDebugAABB(edgeCheckRect, ColorRGBA.Red);
                    }
                }
                
                int intersectionCounter;
                FPVector2 rayVector;

                var stageEdgeFilter = frame.Filter<StageEdge, Transform2D>();
                while (stageEdgeFilter.NextUnsafe(out var stageEdgeEntity, out var stageEdge, out var stageEdgeTransform))
                {
                    if (!stageEdge->Active || stageEdge->GrabbedEntity != EntityRef.None)
                    {
                        continue;
                    }
                    
                    //Ray casting algorithm
                    intersectionCounter = 0;

                    // The edge position is the test point. A horizontal ray to its right is
                    // crossed against every polygon side.
                    rayVector = stageEdgeTransform->Position;

                    // A side is only counted when it straddles the point's Y, one end at or below
                    // and the other strictly above. Its two Y values therefore differ and the
                    // division for xIntersection is never by zero. An odd crossing count means the
                    // point is inside.
                    for (int j = 0; j < polygonVertices.Count; j++)
                    {
                        var polyA = polygonVertices[j].position;
                        var polyB = polygonVertices[(j + 1) % polygonVertices.Count].position;
                        // Check if the ray intersects the edge defined by the two points
                        if ((polyA.Y <= rayVector.Y && polyB.Y > rayVector.Y) || (polyA.Y > rayVector.Y && polyB.Y <= rayVector.Y))
                        {
                            // Calculate the x-coordinate of the intersection point
                            FP xIntersection = (rayVector.Y - polyA.Y) / (polyB.Y - polyA.Y);

                            // Check if the intersection point is to the right of the point
                            if (rayVector.X < polyA.X + xIntersection * (polyB.X - polyA.X))
                            {
                                intersectionCounter++;
                            }
                        }
                    }
                    
                    //While the player has been in the air for fewer frames than the threshold, only an edge
                    //in the held stick direction is grabbed. This prevents back to back ledgegrab
                    
                    if (intersectionCounter % 2 != 0)
                    {
                        // The same early-jump direction rule as the simple check, applied only
                        // after the point is found inside.
                        if (bodyEntity.PhysicsBody->FramesInAir < framesToIgnoreEdge) //Grounded counts as frames in air of 0
                        {
                            
                            FP directionToEdgeEntity = FPMath.Sign(stageEdgeTransform->Position.X - bodyEntity.Transform->Position.X);
                            FP directionToJump = FPMath.Sign(leftStickXValue);
                            
                            if (leftStickXValue != 0 && directionToJump != directionToEdgeEntity)
                            {
                                continue;
                            }
                        }
                        
                        //We're inside the edge
                        FP distance = FPVector2.DistanceSquared(bodyEntity.Transform->Position, stageEdgeTransform->Position);
                        edgeGrabRequest = new EdgeGrabRequest(bodyEntity.Entity, edgeGrab, stageEdgeEntity, stageEdge, distance);
                        return true;
                    }
                }
                return false;
        }

        /// <summary>
        /// Visits every ordered pair of enabled bodies. Each overlapping pair is handled twice per
        /// frame, once from each side, and each time the push uses the first body's min and max
        /// force. Overlap is tested between circles at the ECB centers, with radii scaled by entity
        /// scale.
        /// </summary>
        private unsafe void UpdateCrowdPush(Frame frame, List<PhysicsBodyEntity> activeBodies)
        {
            //Crowd push
            for (int i = 0; i < activeBodies.Count; i++)
            {
                PhysicsBodyEntity bodyEntityA = activeBodies[i];
                //Apply crowdpush only when enabled
                if (!bodyEntityA.PhysicsBody->RuntimePhysics.CrowdPushEnabled) continue;
                
                for (int j = 0; j < activeBodies.Count; j++)
                {
                    // Skips pairing a body with itself; no other pair is excluded.
                    if (j == i) continue;
                    
                    PhysicsBodyEntity bodyEntityB = activeBodies[j];
                    
                    //Apply crowdpush only when enabled
                    if (!bodyEntityB.PhysicsBody->RuntimePhysics.CrowdPushEnabled) continue;

                    FP radiusA = bodyEntityA.GameEntity->Scale * bodyEntityA.PhysicsBody->RuntimePhysics.CrowdPushRadius;
                    FP radiusB = bodyEntityB.GameEntity->Scale * bodyEntityB.PhysicsBody->RuntimePhysics.CrowdPushRadius;
                    
                    FPVector2 centerA = bodyEntityA.PhysicsBody->ECB.GlobalCenter(bodyEntityA.Transform);
                    FPVector2 centerB = bodyEntityB.PhysicsBody->ECB.GlobalCenter(bodyEntityB.Transform);

                    if (PhysicsUtils.CirclesIntersect(centerA, radiusA, centerB, radiusB))
                    {
                        // aDirection is the side of A relative to B: +1 when A is to the right of
                        // B.
                        FP aDirection = FPMath.Sign(centerA.X - centerB.X);
                        FP horizontalDistance = FPMath.Abs(centerA.X - centerB.X);
                        FP combinedRadius = radiusA + radiusB;
                        
                        // The push strength is the distance between horizontal separation and
                        // combined radius, clamped to A's force limits. For example, radii of 0.5
                        // each at a separation of 1 give 0, so the minimum force is used.
                        FP magnitude = -FPMath.Clamp(FPMath.Abs(horizontalDistance - combinedRadius), bodyEntityA.PhysicsBody->RuntimePhysics.CrowdPushMinForce, bodyEntityA.PhysicsBody->RuntimePhysics.CrowdPushMaxForce);
                        FPVector2 totalVelocityA = bodyEntityA.PhysicsBody->GetTotalVelocity(frame);
                        FPVector2 totalVelocityB = bodyEntityB.PhysicsBody->GetTotalVelocity(frame);

                        // A body moving toward the other hands it a quarter of its X velocity: B
                        // moving toward A's side pushes A, and A moving toward B pushes B.
                        if (FPMath.Sign(totalVelocityB.X) == aDirection)
                        {
                            bodyEntityA.PhysicsBody->AddExternalForceX(frame, totalVelocityB.X * FP._0_25);
                        }

                        if (FPMath.Sign(totalVelocityA.X) == -aDirection)
                        {
                            bodyEntityB.PhysicsBody->AddExternalForceX(frame, totalVelocityA.X * FP._0_25);
                        }
                        
                        // magnitude is negative, so A is pushed away from B and B away from A.
                        bodyEntityA.PhysicsBody->AddExternalForceX(frame, magnitude * -aDirection);
                        bodyEntityB.PhysicsBody->AddExternalForceX(frame, magnitude * aDirection);
                    }
                }
            }
        }

        /// <summary>
        /// Hands each visible trigger the list of active bodies. Triggers hidden by a visibility
        /// target with AlterTrigger are skipped.
        /// </summary>
        private unsafe void UpdateTriggers(Frame frame, List<PhysicsBodyEntity> activeBodies)
        {
            //Check for trigger collisions
            var triggerFilter = frame.Filter<Trigger>();
            while (triggerFilter.NextUnsafe(out var triggerEntity, out var trigger))
            {
                if (EntityUtils.TryGetVisibilityTarget(frame, triggerEntity, out var triggerVTarget) &&
                    !triggerVTarget->Visible && triggerVTarget->AlterTrigger)
                {
                    continue;
                }

                trigger->Update(frame, triggerEntity, activeBodies);
            }
        }
        
        /// <summary>
        /// InBlastzone is reset to false for every active body each call, before any edge is
        /// tested. The checks use ECB points, so the whole ECB must be beyond a boundary before it
        /// counts.
        /// </summary>
        private unsafe void UpdateBlastzones(Frame frame, List<PhysicsBodyEntity> activeBodies, FPVector2 blastzoneTopLeft, FPVector2 blastzoneBottomRight)
        {
            //Check if the player has left the blastzone bounds
            for (int i = 0; i < activeBodies.Count; i++)
            {
                bool offStageHorLeft = false;
                PhysicsBodyEntity activeBody = activeBodies[i];
                activeBody.PhysicsBody->InBlastzone = false;

                FPVector2 topPoint = activeBody.PhysicsBody->ECB.GlobalTop(activeBody.Transform);
                FPVector2 bottomPoint = activeBody.PhysicsBody->ECB.GlobalBottom(activeBody.Transform);
                FPVector2 leftPoint = activeBody.PhysicsBody->ECB.GlobalLeft(activeBody.Transform);
                FPVector2 rightPoint = activeBody.PhysicsBody->ECB.GlobalRight(activeBody.Transform);
                
                // A top exit needs DetectTopBlastzone and the ECB bottom at or above the top
                // boundary. When that fires, the other edges are not checked.
                if (activeBody.PhysicsBody->DetectTopBlastzone && bottomPoint.Y >= blastzoneTopLeft.Y)
                {
                    activeBody.PhysicsBody->OnEnterBlastzone(frame, BlastzoneEdge.Top, false);
                }
                else if (activeBody.PhysicsBody->DetectBlastzones)
                {
                    // Bottom, left and right are checked in that order, each overwriting the
                    // previous one, so when several apply right wins over left and left over
                    // bottom.
                    BlastzoneEdge blastzoneEdge = BlastzoneEdge.Undefined;
                    if (topPoint.Y <= blastzoneBottomRight.Y)
                    {
                        blastzoneEdge = BlastzoneEdge.Bottom;
                        offStageHorLeft = true;
                    }

                    if (rightPoint.X <= blastzoneTopLeft.X)
                    {
                        blastzoneEdge = BlastzoneEdge.Left;
                        offStageHorLeft = true;
                    }

                    if (leftPoint.X >= blastzoneBottomRight.X)
                    {
                        blastzoneEdge = BlastzoneEdge.Right;
                        offStageHorLeft = true;
                    }

                    // One OnEnterBlastzone call per body per frame at most, with the last matching
                    // edge.
                    if (offStageHorLeft)
                    {
                        activeBody.PhysicsBody->OnEnterBlastzone(frame, blastzoneEdge, false);
                    }
                }
            }
        }
        #endregion
    }
}
