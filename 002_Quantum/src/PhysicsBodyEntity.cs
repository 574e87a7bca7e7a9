/*
 * Groups an entity reference with pointers to its GameEntity, PhysicsBody and Transform2D
 * components, so physics code can pass one value instead of repeating lookups.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public struct PhysicsBodyEntity
  {
    public EntityRef Entity;
    public unsafe GameEntity* GameEntity;
    public unsafe PhysicsBody* PhysicsBody;
    public unsafe Transform2D* Transform;

    public unsafe PhysicsBodyEntity(EntityRef entity, GameEntity* gameEntity, PhysicsBody* physicsBody, Transform2D* transform)
    {
      this.Entity = entity;
      this.GameEntity = gameEntity;
      this.PhysicsBody = physicsBody;
      this.Transform = transform;
    }
  }
}
