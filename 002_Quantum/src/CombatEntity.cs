/*
 * Gathers the component pointers and combat asset of one entity into a single value, so hit and
 * grab code can read instigator and victim through one struct. Create fills it with one lookup per
 * component, and CombatData is resolved only when the Combat component is found.
 */
namespace Quantum
{
  public unsafe struct CombatEntity
  {
    public CombatData CombatData;
    public EntityRef Entity;
    public GameEntity* GameEntity;
    public Combat* Combat;
    public Grab* Grab;
    public PhysicsBody* PhysicsBody;
    public Transform2D* Transform;

    public static CombatEntity Create(Frame frame, EntityRef entity)
    {
      CombatEntity combatEntity = new CombatEntity
      {
        Entity = entity
      };

      EntityUtils.TryGetGameEntity(frame, entity, out combatEntity.GameEntity);
      if (EntityUtils.TryGetCombat(frame, entity, out combatEntity.Combat))
      {
        frame.TryFindAsset(combatEntity.Combat->CombatData, out combatEntity.CombatData);
      }
      EntityUtils.TryGetGrab(frame, entity, out combatEntity.Grab);
      EntityUtils.TryGetPhysicsBody(frame, entity, out combatEntity.PhysicsBody);
      EntityUtils.TryGetTransform(frame, entity, out combatEntity.Transform);
      return combatEntity;
    }
  }

}
