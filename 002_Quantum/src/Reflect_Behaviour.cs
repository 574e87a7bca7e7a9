/*
 * Reflects the target on execute. Ownership passes to the Combat component's last reflector, and
 * the target's current total velocity is flipped per axis by the ReflectionVectorX and
 * ReflectionVectorY variables. The sign of the reflected X sets the facing. The result goes to
 * output variables, either as one speed plus a rotation relative to the facing or as X and Y
 * components. OutReflectedFlag is set to 1 in both modes.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
    [Serializable]
    public class Reflect_Behaviour : StateBehaviour
    {
        [Quantum.Inspector.Header("For this Behaviour it is required to have the following variables in the state machine\n" +
            "You can then use the RedirectionSpeed params to apply the velocity calculated here")]
        [DrawWithLabel]
        public EntityVariable ReflectionVectorX;
        [DrawWithLabel]
        public EntityVariable ReflectionVectorY;

        [Quantum.Inspector.Header("Output Variables")]
        public ReflectionMode ReflectMode = ReflectionMode.LocalSpeed;
        [DrawWithLabel]
        public EntityVariable OutReflectedFlag;

        [DrawWithLabel][Quantum.Inspector.DrawIf("ReflectMode", (Int32)ReflectionMode.LocalSpeed, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
        public EntityVariable OutReflectionSpeed;
        [DrawWithLabel][Quantum.Inspector.DrawIf("ReflectMode", (Int32)ReflectionMode.GlobalSpeed, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
        public EntityVariable OutReflectionSpeedX;
        [DrawWithLabel][Quantum.Inspector.DrawIf("ReflectMode", (Int32)ReflectionMode.GlobalSpeed, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
        public EntityVariable OutReflectionSpeedY;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            targetEntityData.GameEntity->Owner = targetEntityData.Combat->LastReflector;
            targetEntityData.Combat->OnChangeOwner(frame, targetEntityData.Combat->LastReflector);

            FPVector2 currentSpeed = targetEntityData.PhysicsBody->GetTotalVelocity(frame);
            FP currentSpeedMagnitude = currentSpeed.Magnitude;
            // The velocity is split into a magnitude and a unit direction, so the per-axis factors
            // act on the direction and the speed can be reapplied afterwards.
            FPVector2 speedDirection = currentSpeed.Normalized;

            speedDirection.X *= ReflectionVectorX.GetValue(frame, targetEntityData);
            speedDirection.Y *= ReflectionVectorY.GetValue(frame, targetEntityData);

            targetEntityData.GameEntity->FacingDirection = FPMath.RoundToInt(FPMath.Sign(speedDirection.X));
            // X becomes absolute after the facing is taken from it. Example: with a velocity of
            // (3, 4) and factors of -1 and 1, the direction (0.6, 0.8) becomes (-0.6, 0.8), giving
            // a facing of -1. It then becomes (0.6, 0.8) and is scaled back to (3, 4).
            speedDirection.X = FPMath.Abs(speedDirection.X);

            speedDirection *= currentSpeedMagnitude;

            switch (ReflectMode)
            {
                case ReflectionMode.LocalSpeed:
                    // Example: for (3, 4) the angle is about 53.13 degrees, and with a facing of
                    // -1 the stored rotation is about 126.87.
                    FP angle = FPMath.Atan2(speedDirection.Y, speedDirection.X) * FP.Rad2Deg;

                    if (targetEntityData.GameEntity->FacingDirection == 1)
                    {
                        targetEntityData.GameEntity->Rotation = angle;
                    }
                    else
                    {
                        targetEntityData.GameEntity->Rotation = 180 - angle;
                    }

                    // LocalSpeed writes the original magnitude, so factors other than plus or
                    // minus one change only the angle here. GlobalSpeed, by contrast, writes the
                    // scaled components.
                    OutReflectionSpeed.SetValue(frame, targetEntityData, currentSpeedMagnitude);
                    break;
                case ReflectionMode.GlobalSpeed:
                    OutReflectionSpeedX.SetValue(frame, targetEntityData, FPMath.Abs(speedDirection.X));
                    OutReflectionSpeedY.SetValue(frame, targetEntityData, speedDirection.Y);
                    break;
            }

            OutReflectedFlag.SetValue(frame, targetEntityData, 1);
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {

        }
    }
}
