/*
 * Forces an entity's position, velocity, physics activity and facing from one serialized command.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandApplyPosition : BaseCommand
  {
    public EntityRef EntityRef;
    public FPVector2 Position;
    public FPVector2 Velocity;
    public int Direction;
    public bool DeactivatePhysics;

    /// <summary>
    /// The field order here is the wire layout, so every peer must serialize in this same order.
    /// </summary>
    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref EntityRef);
      stream.Serialize(ref Position);
      stream.Serialize(ref Velocity);
      stream.Serialize(ref Direction);
      stream.Serialize(ref DeactivatePhysics);
    }

    public override unsafe void Execute(Frame frame)
    {
      var p = new FPVector2(Position.X, Position.Y);
      var v = new FPVector2(Velocity.X, Velocity.Y);
      // Teleports only when the position actually changes, so a same-position update skips the
      // teleport.
      if (EntityUtils.TryGetTransform(frame, EntityRef, out Transform2D* transform) && transform->Position != p)
      {
        PhysicsSystem.TeleportEntity(frame, EntityRef, p, true);
      }

      if (EntityUtils.TryGetPhysicsBody(frame, EntityRef, out PhysicsBody* body))
      {
        body->Active = !DeactivatePhysics;
        body->Velocity = v;
        // A Y of exactly 0 forces Grounded true; other heights leave the flag as it was.
        if (Position.Y == 0)
        {
          body->Grounded = true;
        }
      }

      if (EntityUtils.TryGetGameEntity(frame, EntityRef, out GameEntity* gameEntity))
      {
        gameEntity->UpdateVisibility(frame, true);
        gameEntity->UpdateFacingDirection(frame, gameEntity, Direction);
      }
    }
  }
}
