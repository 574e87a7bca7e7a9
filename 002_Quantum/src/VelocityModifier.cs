/*
 * Changes the velocity of bodies touched by a trigger on the same entity. Trigger calls
 * ApplyVelocity as an impulse when a body enters (type Initial) or leaves (type InitialOnExit).
 * Update handles the Constant type by applying external forces every tick to each body in that
 * trigger's BodiesInTrigger list. An impulse either adds, sets or multiplies the velocity per
 * axis, as chosen by OperationType.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;

namespace Quantum
{
    /// <summary>
    /// The offsets are explicit and do not follow declaration order. GetHashCode still hashes the
    /// fields in declaration order.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct VelocityModifier : IComponent
    {
        [FieldOffset(0)]
        public QBoolean Active;
        [FieldOffset(16)]
        public VelocityModifierCondition ApplyXVelocityCondition;
        [FieldOffset(20)]
        public VelocityModifierCondition ApplyYVelocityCondition;
        [FieldOffset(4)]
        public QBoolean ChangeState;
        [FieldOffset(32)]
        public EntityRef Entity;
        [FieldOffset(40)]
        public FP MaxYClamp;
        [FieldOffset(24)]
        public VelocityOperation OperationType;
        [FieldOffset(8)]
        public QBoolean ResetMovesetLimiter;
        [FieldOffset(12)]
        [FramePrinter.PtrQList(typeof(TargetStatePerEntity))]
        private Ptr TargetStatePerEntityPtr;
        [FieldOffset(28)]
        public VelocityType Type;
        [FieldOffset(48)]
        public FP XVelocityModifier;
        [FieldOffset(56)]
        public FP YVelocityModifier;

        /// <summary>
        /// Typed handle over the raw TargetStatePerEntityPtr.
        /// </summary>
        public QListPtr<TargetStatePerEntity> TargetStatePerEntity
        {
            get => new QListPtr<TargetStatePerEntity>(TargetStatePerEntityPtr);
            set => TargetStatePerEntityPtr = value.Ptr;
        }

        /// <summary>
        /// Enum fields are added as their integer values. The list is hashed by its pointer, and
        /// the arithmetic wraps on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 1187;
                hash = hash * 31 + Active.GetHashCode();
                hash = hash * 31 + (int)ApplyXVelocityCondition;
                hash = hash * 31 + (int)ApplyYVelocityCondition;
                hash = hash * 31 + ChangeState.GetHashCode();
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + MaxYClamp.GetHashCode();
                hash = hash * 31 + (int)OperationType;
                hash = hash * 31 + ResetMovesetLimiter.GetHashCode();
                hash = hash * 31 + TargetStatePerEntityPtr.GetHashCode();
                hash = hash * 31 + (int)Type;
                hash = hash * 31 + XVelocityModifier.GetHashCode();
                hash = hash * 31 + YVelocityModifier.GetHashCode();
                return hash;
            }
        }
        
        /// <summary>
        /// Only resets the list pointer to default, without touching the list itself.
        /// </summary>
        public void ClearPointers(Frame f, EntityRef entity)
        {
            TargetStatePerEntityPtr = default;
        }

        public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr)
        {
            var component = (VelocityModifier*)ptr;
            component->ClearPointers((Frame)frame, entity);
        }

        /// <summary>
        /// Only the Constant type acts here. The entity must also carry a Trigger whose body list
        /// resolves, or nothing happens.
        /// </summary>
        public void Update(Frame frame, EntityRef entity)
        {  
            if (Type != VelocityType.Constant)
                return;

            if (EntityUtils.TryGetTrigger(frame, entity, out Trigger* trigger))
            {
                if (!frame.TryResolveList(trigger->BodiesInTrigger, out var bodiesInTrigger)) 
                    return;
                    
                foreach (var bodyInTrigger in bodiesInTrigger)
                {
                    // Calls without impulse, so each body gets XVelocityModifier and
                    // YVelocityModifier as external forces on every tick it stays inside.
                    ApplyVelocity(frame, bodyInTrigger);
                }
            }
        }
        
        /// <summary>
        /// Does nothing if the other entity has no PhysicsBody. With impulse false it adds external
        /// forces, and with impulse true it applies OperationType.
        /// </summary>
        public void ApplyVelocity(Frame frame, EntityRef otherEntity, bool impulse = false)
        {
            if (EntityUtils.TryGetPhysicsBody(frame, otherEntity, out PhysicsBody* physicsBody))
            {
                // The moveset limiter is reset on both the force path and the impulse path, using
                // the FromLand context.
                if (ResetMovesetLimiter)
                {
                    if (EntityUtils.TryGetMovesetLimiter(frame, otherEntity, out MovesetLimiter* movesetLimiter))
                    {
                        movesetLimiter->Reset(frame, MovesetLimiterResetContext.FromLand);
                    }
                }
                
                if (!impulse)
                {
                    physicsBody->AddExternalForceX(frame, XVelocityModifier);
                    physicsBody->AddExternalForceY(frame, YVelocityModifier);
                    return;
                }
                
                // An OperationType that matches none of the three branches leaves the velocity
                // unchanged.
                if (OperationType == VelocityOperation.Add)
                {
                    physicsBody->AddVelocityX(frame, XVelocityModifier);
                    physicsBody->AddVelocityY(frame, YVelocityModifier);
                }
                else if (OperationType == VelocityOperation.Set)
                {
                    physicsBody->SetVelocityX(frame, XVelocityModifier);
                    physicsBody->SetVelocityY(frame, YVelocityModifier);
                }
                else if (OperationType == VelocityOperation.Multiply)
                {
                    // Multiply changes an axis only when its current velocity meets that axis's
                    // condition.
                    bool applyY = false, applyX = false;
                    
                    // Positive requires a velocity above 0 and Negative one below 0. Any requires
                    // a nonzero velocity. A condition value outside these three leaves the axis
                    // unchanged.
                    switch (ApplyXVelocityCondition)
                    {
                        case VelocityModifierCondition.Positive:
                            if (physicsBody->Velocity.X > 0)
                                applyX = true;
                            break;
                        case VelocityModifierCondition.Negative:
                            if (physicsBody->Velocity.X < 0)
                                applyX = true;
                            break;
                        case VelocityModifierCondition.Any:
                            if (physicsBody->Velocity.X > 0 || physicsBody->Velocity.X < 0)
                                applyX = true;
                            break;
                    }
                    
                    switch (ApplyYVelocityCondition)
                    {
                        case VelocityModifierCondition.Positive:
                            if (physicsBody->Velocity.Y > 0)
                                applyY = true;
                            break;
                        case VelocityModifierCondition.Negative:
                            if (physicsBody->Velocity.Y < 0)
                                applyY = true;
                            break;
                        case VelocityModifierCondition.Any:
                            if (physicsBody->Velocity.Y > 0 || physicsBody->Velocity.Y < 0)
                                applyY = true;
                            break;
                    }
                    
                    if (applyX)
                        physicsBody->MultiplyVelocityX(frame, XVelocityModifier );
                    
                    if (applyY)
                    {
                        physicsBody->MultiplyVelocityY(frame, YVelocityModifier);

                        // The clamp applies only after a Y multiply and only limits upward speed.
                        // Example: Vy 4 times 2 gives 8, and a MaxYClamp of 6 sets it back to 6.
                        if (physicsBody->Velocity.Y > MaxYClamp)
                            physicsBody->SetVelocityY(frame, MaxYClamp);
                    }
                }
            }
        }
    }
}
