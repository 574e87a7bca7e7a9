/*
 * Handles bomb entities. Each tick it counts down the fuse, caps the falling speed at 5 and pushes
 * the bomb upward while it sits below a height of 0.4. When the fuse runs out, it destroys the
 * nearest static hexagon collider within the bomb's radius. That step raises events, records the
 * collider in DisabledColliders so AstarSystem treats its cell as passable, and disables it. It
 * then stuns and knocks back every player inside the same radius, raises an explosion event and
 * destroys the bomb.
 */
using Photon.Deterministic;

namespace Quantum
{
  public unsafe class BombSystem : SystemMainThreadFilter<Bombs>, IRoundReset
  {
    public void OnReset(Frame f) {
      OnInit(f);
    }

    public override void OnInit(Frame f)
    {

    }

    public override void Update(Frame f, ref Bombs filter)
    {
      filter.bomb->Timer -= f.DeltaTime;
      if (filter.b->Velocity.Y < -5)
      {
        filter.b->Velocity.Y = -5;
      }

      if (filter.t->Position.Y < FP._0_10 * 4)
      {
        // Acts like a spring: the push grows with depth below 0.4, scaled by 20 per second.
        var distance = FPMath.Abs(filter.t->Position.Y - FP._0_10 * 4);
        if (filter.b->Velocity.Y < 0)
        {
          // FP 0.1 × 9 damps downward velocity to 90% each frame, so the bomb settles instead of
          // bouncing.
          filter.b->Velocity.Y = filter.b->Velocity.Y * FP._0_10 * FP._9;
        }

        filter.b->Velocity.Y = filter.b->Velocity.Y + distance * f.DeltaTime * 20;
      }

      if (filter.bomb->Timer < 0)
      {

        var layermask = Layers.GetLayerMask("hexagon");

        var hits = f.Physics3D.OverlapShape(filter.t->Position, FPQuaternion.Identity, Shape3D.CreateSphere(filter.bomb->Radius), layermask, QueryOptions.HitStatics);
        if (hits.Count > 0)
        {
          int minIndex = -1;
          // A hit is picked only if its squared distance is below 1000, which is about 31.6 units.
          FP minDist = 1000;
          for (int i = 0; i < hits.Count; i++)
          {
            var pos = f.Map.StaticColliders3D[hits[i].StaticColliderIndex].Position;
            var dist = FPVector3.DistanceSquared(filter.t->Position, pos);
            // Debug line from the bomb to each candidate collider.
            Draw.Line(filter.t->Position, pos, ColorRGBA.Red);
            if (dist < minDist)
            {
              minDist = dist;
              minIndex = i;
            }
          }

          if (minIndex >= 0)
          {
            // Raises the destroy event before the collider is disabled and before the raft event
            // reads its position.
            f.Events.StaticDestroy(hits[minIndex].StaticColliderIndex);
            var dlist = f.ResolveList(f.Global->DisabledColliders);
            dlist.Add(hits[minIndex].StaticColliderIndex);
            f.Physics3D.SceneMesh.DisableStaticCollider(f, hits[minIndex].StaticColliderIndex);

            f.Events.RaftDestroy(hits[minIndex].StaticColliderIndex, f.Map.StaticColliders3D[hits[minIndex].StaticColliderIndex].Position);
          }

        }

        int playerMask = Layers.GetLayerMask("player");
        var playerHits = f.Physics3D.OverlapShape(filter.t->Position, FPQuaternion.Identity, Shape3D.CreateSphere(filter.bomb->Radius), playerMask, QueryOptions.HitDynamics);

        if (playerHits.Count > 0)
        {
          for (int i = 0; i < playerHits.Count; i++)
          {
            if (
              f.Unsafe.TryGetPointer<FallGirl>(playerHits[i].Entity, out var fg)
              && f.Unsafe.TryGetPointer<PhysicsBody3D>(playerHits[i].Entity, out var body)
              && f.Unsafe.TryGetPointer<Transform3D>(playerHits[i].Entity, out var ptransform))
            {
              MovementSystem.SetStun(f, playerHits[i].Entity, fg, body, false);
              // Horizontal direction from the bomb to the player. The Y component is zeroed so the
              // push is outward, with lift added separately.
              var v = ptransform->Position - filter.t->Position;
              v.Y = 0;
              var randC = f.RNG->Next() * FP.PiTimes2;
              // The impulse is (dir*3 + up*3)*0.75, which is 2.25 outward and 2.25 up. It is
              // applied at a random point on a 0.05-radius circle 0.05 up, adding a slight spin.
              body->AddLinearImpulse((v.Normalized * 3 + FPVector3.Up * 3 )* FP._0_75, new FPVector3(FPMath.Sin(randC) * FP._0_05, FP._0_05, FPMath.Cos(randC) * FP._0_05));
            }
          }
        }

        f.Events.BombExplosion(filter.t->Position);
        f.Destroy(filter.e);
      }
    }
  }
}
