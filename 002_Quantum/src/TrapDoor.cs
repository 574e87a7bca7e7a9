/*
 * Turns a door entity between two angles in response to switches. Activate and Deactivate flip
 * IsOn and play a VFX at the door. Update then turns the transform toward OnRotation or
 * OffRotation at a rate set by RotationSpeed. TrapDoorSwitch sets the flag on every door whose
 * SwitchIDToReactHash equals its own SwitchIDHash.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;
    using Quantum.Inspector;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct TrapDoor : Quantum.IComponent
    {
        [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
        public EntityRef Entity;
        [System.Runtime.InteropServices.FieldOffsetAttribute(4)]
        [HideInInspector()]
        public QBoolean IsOn;
        /// <summary>
        /// OffRotation and OnRotation are in degrees, because Update compares them with the
        /// transform's rotation after converting that from radians.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffsetAttribute(16)]
        public FP OffRotation;
        [System.Runtime.InteropServices.FieldOffsetAttribute(24)]
        public FP OnRotation;
        [System.Runtime.InteropServices.FieldOffsetAttribute(32)]
        public FP RotationSpeed;
        [System.Runtime.InteropServices.FieldOffsetAttribute(40)]
        public QString64 SwitchIDToReact;
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        [HideInInspector()]
        public Int32 SwitchIDToReactHash;
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hash = 1151;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + IsOn.GetHashCode();
                hash = hash * 31 + OffRotation.GetHashCode();
                hash = hash * 31 + OnRotation.GetHashCode();
                hash = hash * 31 + RotationSpeed.GetHashCode();
                hash = hash * 31 + SwitchIDToReact.GetHashCode();
                hash = hash * 31 + SwitchIDToReactHash.GetHashCode();
                return hash;
            }
        }
        public void Update(Frame frame)
        {
            if (!EntityUtils.TryGetTransform(frame, Entity, out var transform))
            {
                return;
            }
            
            // A delta time of zero or less, or a RotationSpeed of zero, leaves the door where it
            // is.
            var deltaTime = GameTimeManager.DeltaTime(frame);
            
            // PROCEED WITH ANIMATION
            if (deltaTime > FP._0 && RotationSpeed != FP._0)
            {
                // The stored rotation is in radians. Working in degrees lets it be compared with
                // the configured angles directly, and the result is converted back before it is
                // written.
                var currentRotation = transform->Rotation* FP.Rad2Deg;
                var target = currentRotation;
                if(IsOn)
                {
                    target = OnRotation;
                }
                else
                {
                    target = OffRotation;
                }
                
                // Exact FP equality stops the motion once the target is reached. The amount passed
                // is deltaTime * RotationSpeed; for example, 1/60 * 90 = 1.5 degrees for that
                // update.
                if(target != currentRotation)
                {
                    // Work out which direction to move to get to the target
                    transform->Rotation = MathUtils.MoveTowardsAngle(currentRotation, target, deltaTime * RotationSpeed) * FP.Deg2Rad;
                }
            }
        }
        /// <summary>
        /// This only sets the flag. The rotation follows over later Update calls instead of
        /// snapping.
        /// </summary>
        public void Activate(Frame frame)
        {
            IsOn = true;
            PlayActivationVFX(frame);
        }
        public void Deactivate(Frame frame)
        {
            IsOn = false;           
            PlayActivationVFX(frame);
        }
        /// <summary>
        /// Activation and deactivation both play the same switch-activation VFX from the simulation
        /// settings, positioned at the door. A door with no transform plays nothing.
        /// </summary>
        private void PlayActivationVFX(Frame frame)
        {
            if(!EntityUtils.TryGetTransform(frame, Entity, out var transform))
            {
                return;
            }

            VFXPlayAttributes vfxPlayAttributes = new VFXPlayAttributes();
            vfxPlayAttributes.OverridePosition = true;
            vfxPlayAttributes.Position = transform->Position.ToFPVector3();

            var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            frame.Events.PlayVFX(settings.SwitchActivationVFX_ID.Hash, this.Entity, vfxPlayAttributes);
        }
    }
}
