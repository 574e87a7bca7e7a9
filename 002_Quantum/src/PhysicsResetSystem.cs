/*
 * Per-frame bookkeeping for each player: reads the Grounded flag set since its last run to choose
 * the surface, clear jumping and record fall speed, then clears Grounded, MeshCollisions and
 * DynamicRotate so they hold only if set again before its next run.
 */
using Photon.Deterministic;

namespace Quantum
{
  public unsafe class PhysicsResetSystem : SystemMainThreadFilter<FallGirlFilter>, IRoundReset
  {
    public void OnReset(Frame f)
    {
    }
    public override void Update(Frame f, ref FallGirlFilter filter)
    {
      var mapConfig = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);

      if (filter.fg->Grounded)
      {
        filter.fg->currentSurface = mapConfig.defaultSurface.Id;

        if (filter.fg->JumpTimer < 0 && filter.fg->Stunned == false)
          filter.fg->Jumping = false;

        filter.fg->FallVelocity = 0;
      }
      else
      {
        if (!filter.fg->Sliding)
          filter.fg->currentSurface = mapConfig.airSurface.Id;
        filter.fg->FallVelocity = -filter.b->Velocity.Y;
      }

      if (!filter.fg->Grounded && !filter.fg->Sliding)
        filter.fg->groundNormal = FPVector3.Up;

      // OldGrounded is a counter kept in 0..4 that rises while grounded and falls while airborne.
      if (filter.fg->Grounded) filter.fg->OldGrounded = FPMath.Clamp(filter.fg->OldGrounded + 1, 0, 4);
      else filter.fg->OldGrounded = FPMath.Clamp(filter.fg->OldGrounded - 1, 0, 4);

      filter.fg->Grounded = false;

      filter.fg->MeshCollisions = 0;
      filter.fg->DynamicRotate = false;
    }
  }
}
