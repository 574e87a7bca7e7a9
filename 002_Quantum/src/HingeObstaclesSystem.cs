/*
 * Keeps hinged obstacles pinned in place and turning only on chosen axes: OnInit records each
 * start position and rotation, and Update restores the position, masks rotation by LockRotation,
 * zeroes linear velocity, optionally caps angular speed and, once RestoreTimer runs out, eases
 * back to the start rotation. A player collision resets RestoreTimer to half a second, so the
 * return starts only after contact stops.
 */
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum
{
  public unsafe class HingeObstaclesSystem : SystemMainThreadFilter<HingeObstacles>, ISignalOnCollision3D, IRoundReset
  {
    public void OnReset(Frame f)
    {
      OnInit(f);
    }
    public override void OnInit(Frame f)
    {
      //to check amount of obstacles with force areas
      f.Global->HingeCount = 0;

      var hinges = f.Unsafe.GetComponentBlockIterator<HingeObstacle>();
      foreach ((var entity, var hinge) in hinges)
      {

        if (f.Unsafe.TryGetPointer(entity, out HingeObstacle* obstacle))
        {
          f.Global->HingeCount++;

          if (f.Unsafe.TryGetPointer(entity, out Transform3D* transform))
          {
            obstacle->Position = transform->Position;
            obstacle->OriginalRotation = transform->Rotation.AsEuler;
          }
        }
        
      }

    }

    public override void Update(Frame f, ref HingeObstacles filter)
    {

      filter.t->Position = filter.ho->Position;

      // Rotation is taken relative to the start pose and each Euler axis is multiplied by
      // LockRotation, so 0 removes turning on that axis and 1 keeps it.
      FPVector3 euler = (FPQuaternion.Inverse( FPQuaternion.Euler(filter.ho->OriginalRotation)) * filter.t->Rotation).AsEuler;
      euler.X = euler.X * filter.ho->LockRotation.X;
      euler.Y = euler.Y * filter.ho->LockRotation.Y;
      euler.Z = euler.Z * filter.ho->LockRotation.Z;

      filter.t->Rotation = (FPQuaternion.Euler(filter.ho->OriginalRotation)) * (FPQuaternion.Euler(euler)) ;

      filter.b->Velocity = FPVector3.Zero;
      filter.ho->RestoreTimer -= f.DeltaTime;
      if (filter.ho->RestoreTimer < 0 && filter.ho->RestoreRotation == true)
      {
          filter.t->Rotation = FPQuaternion.Slerp(filter.t->Rotation, FPQuaternion.Euler(filter.ho->OriginalRotation), f.DeltaTime);
      }
      if (filter.ho->LimitAngularSpeed == true)
      {
          FPVector3 vel = filter.b->AngularVelocity;
          // AngularSpeedLimit is in degrees per second; each axis is clamped on its own, so a
          // limit of 90 caps every component at about 1.571 rad/s and keeps its sign.
          FP limit = filter.ho->AngularSpeedLimit * FP.Deg2Rad; //convert to radians
          if (FPMath.Abs(vel.X) > limit) vel.X = FPMath.Sign(vel.X) * limit;
          if (FPMath.Abs(vel.Y) > limit) vel.Y = FPMath.Sign(vel.Y) * limit;
          if (FPMath.Abs(vel.Z) > limit) vel.Z = FPMath.Sign(vel.Z) * limit;
          filter.b->AngularVelocity = vel;
      }

    }

    public void OnCollision3D(Frame frame, CollisionInfo3D info)
    {
      if (frame.Global->HingeCount < 1) return;

      if (frame.Unsafe.TryGetPointer<HingeObstacle>(info.Entity, out var hinge))
      {

        if (frame.Unsafe.TryGetPointer<FallGirl>(info.Other, out var fg))
        {
          hinge->RestoreTimer = FP._0_50;
        }
      }
    }
  }
}
