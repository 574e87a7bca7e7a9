/*
 * Redirects the target on execute. It hands ownership to the Combat component's last redirector,
 * counts the redirection, and turns a capped speed and the stored redirect angle into output
 * variables for the state machine. The speed grows from InitialSpeed by RedirectionSpeedIncrease
 * for each redirection, and the combat settings may remap the angle. LocalSpeed mode writes one
 * speed and sets a rotation relative to the facing, while GlobalSpeed mode writes X and Y
 * components. OutRedirectedFlag is set to 1 in both modes.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
    [Serializable]
    public class Redirect_Behaviour : StateBehaviour
    {
        [Quantum.Inspector.Header("For this Behaviour it is required to have the following variables in the state machine\n" +
            "You can then use the RedirectionSpeed params to apply the velocity calculated here")]
        [DrawWithLabel]
        public EntityVariable Redirections;
        [DrawWithLabel]
        public EntityVariable InitialSpeed;
        [DrawWithLabel]
        public EntityVariable RedirectionSpeedIncrease;
        [DrawWithLabel]
        public EntityVariable MaxSpeed;

        [Quantum.Inspector.Header("Output Variables")]
        public RedirectionMode RedirectMode = RedirectionMode.LocalSpeed;
        [DrawWithLabel]
        public EntityVariable OutRedirectedFlag;

        [DrawWithLabel][Quantum.Inspector.DrawIf("RedirectMode", (Int32)RedirectionMode.LocalSpeed, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
        public EntityVariable OutRedirectionSpeed;
        [DrawWithLabel][Quantum.Inspector.DrawIf("RedirectMode", (Int32)RedirectionMode.GlobalSpeed, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
        public EntityVariable OutRedirectionX;
        [DrawWithLabel][Quantum.Inspector.DrawIf("RedirectMode", (Int32)RedirectionMode.GlobalSpeed, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
        public EntityVariable OutRedirectionY;

        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            // Ownership moves before any speed is computed, and OnChangeOwner is passed the same
            // redirector.
            targetEntityData.GameEntity->Owner = targetEntityData.Combat->LastRedirector;
            targetEntityData.Combat->OnChangeOwner(frame, targetEntityData.Combat->LastRedirector);

            // The counter is incremented first and then read back, so the first redirection
            // already adds one step. Example: an initial speed of 10, an increase of 2 and a
            // counter going from 2 to 3 give 10 + 3 * 2 = 16.
            Redirections.SetValue(frame, targetEntityData, Redirections.GetValue(frame, targetEntityData) + 1);
            FP velocity = InitialSpeed.GetValue(frame, targetEntityData);
            FP newVelocityMagnitude = velocity + (Redirections.GetValue(frame, targetEntityData) * RedirectionSpeedIncrease.GetValue(frame, targetEntityData));
            FP maxRedirectSpeed = MaxSpeed.GetValue(frame, targetEntityData);

            // The cap test compares the new speed alone against the maximum.
            // Example: initial 10, new 16, max 20 gives 16 <= 20, so the speed stays 16.
            if (newVelocityMagnitude > maxRedirectSpeed)
            {
                newVelocityMagnitude = maxRedirectSpeed;
            }         

            FP newAngle = targetEntityData.Combat->RedirectAngle;

            // Without combat settings data, the raw RedirectAngle is used unchanged.
            CombatSettingsData combatSettingsData = frame.SimulationConfig.GetCombatSettingsData(frame);

            if (combatSettingsData != null)
            {
                newAngle = combatSettingsData.GetRedirectAngle(newAngle);
            }

            FPVector2 newVelocity = MathUtils.GetDirectionFromAngle(newAngle);

            // The facing is the rounded sign of the direction's X component.
            targetEntityData.GameEntity->FacingDirection = FPMath.RoundToInt(FPMath.Sign(newVelocity.X));

            switch (RedirectMode)
            {
                case RedirectionMode.LocalSpeed:

                    if (targetEntityData.GameEntity->FacingDirection == 1)
                    {
                        targetEntityData.GameEntity->Rotation = newAngle;
                    }
                    else
                    {
                        // For a facing other than 1, the angle is mirrored; for example, a
                        // newAngle of 150 stores a rotation of 30.
                        targetEntityData.GameEntity->Rotation = 180 - newAngle;
                    }

                    OutRedirectionSpeed.SetValue(frame, targetEntityData, newVelocityMagnitude);
                    break;
                case RedirectionMode.GlobalSpeed:
                    // X is stored as an absolute value, so horizontal direction is carried by
                    // FacingDirection alone, while Y keeps its sign.
                    OutRedirectionX.SetValue(frame, targetEntityData, FPMath.Abs(newVelocity.X) * newVelocityMagnitude);
                    OutRedirectionY.SetValue(frame, targetEntityData, newVelocity.Y * newVelocityMagnitude);
                    break;
            }

            OutRedirectedFlag.SetValue(frame, targetEntityData, 1);
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {

        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
        {

        }
    }
}
