using Photon.Deterministic;

namespace Quantum
{
    /// <summary>
    /// Spins a laser at RotationSpeed degrees per second from its initial rotation.
    /// </summary>
    [System.Serializable]
    public class Laser_Behaviour : StateBehaviour
    {
        public FP RotationSpeed = 57;
        
        protected override unsafe void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
            HasUpdateLogic = true;
            
            if (EntityUtils.TryGetLaser(frame, targetEntityData.Entity, out var laser))
            {
                // InitialRotation is in degrees, like the rotation it starts (wrapped to [0, 360) below).
                targetEntityData.GameEntity->Rotation = laser->InitialRotation;
            }
        }

        protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
            if (EntityUtils.TryGetLaser(frame, targetEntityData.Entity, out var laser))
            {
                // CCW maps to -1, so the angle decreases each frame for that direction.
                int rotationDir = laser->RotationDirection == LaserDirection.Left ? -1 : 1;
                // RotationSpeed (degrees per second) is multiplied by frame time and added to the
                // angle, e.g. 57 * 1/60 adds about 0.95 degrees per frame.
                targetEntityData.GameEntity->Rotation = MathUtils.NormalizedAngle(targetEntityData.GameEntity->Rotation + rotationDir * RotationSpeed * GameTimeManager.DeltaTime(frame));
            }
        }
    }
}
