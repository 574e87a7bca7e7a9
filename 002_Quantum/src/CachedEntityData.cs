/*
 * Gathers pointers to an entity's components into one value, so systems can reach them without
 * repeating lookups. Create resolves each component through EntityUtils and ignores most of the
 * lookup results, so the struct does not record which components were found. The character pointer
 * is looked up only when the game entity type is Character. The behaviour hash sets are resolved
 * only when requested and a state machine exists. All pointers come from the frame passed to
 * Create.
 */
namespace Quantum
{
  using Quantum;

  public struct CachedEntityData
  {
    public EntityRef Entity;
    public unsafe GameEntity* GameEntity;
    public unsafe EntityModifierTarget* EntityModifierTarget;
    public unsafe StellarCharacter* Character;
    public unsafe Transform2D* Transform;
    public unsafe InputBuffer* InputBuffer;
    public unsafe StateMachine* StateMachine;
    public unsafe CustomAnimator* CustomAnimator;
    public unsafe PhysicsBody* PhysicsBody;
    public unsafe KinematicBody* KinematicBody;
    public unsafe Combat* Combat;
    public unsafe Grab* Grab;

    /// <summary>
    /// Set to true only when Create was asked for the behaviour sets and the entity has a state
    /// machine. It is set even if a TryResolveHashSet call fails, because those results are not
    /// checked.
    /// </summary>
    public bool HasCachedHashSets;
    public Collections.QHashSet<AssetGuid> ExecutedBehaviours;
    public Collections.QHashSet<AssetGuid> FinishedBehaviours;

    /// <summary>
    /// Generates an instance of CachedEntityData using the provided entityRef variable
    /// and generates the necessary common variables for the systems to work
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="entity"></param>
    /// <returns></returns>
    public static unsafe CachedEntityData Create(Frame frame, EntityRef entity, bool generateBehaviourHashSets = false)
    {
      CachedEntityData data = new()
      {
        Entity = entity,
      };

      // The Projectile and Item cases resolve nothing extra, so only characters get the
      // StellarCharacter pointer.
      if (EntityUtils.TryGetGameEntity(frame, entity, out data.GameEntity))
      {
        switch (data.GameEntity->EntityType)
        {
          case GameEntityType.Character:
            EntityUtils.TryGetStellarCharacter(frame, entity, out data.Character);
            break;

          case GameEntityType.Projectile:
            break;

          case GameEntityType.Item:
            break;
        }
      }

      EntityUtils.TryGetEntityModifierTarget(frame, entity, out data.EntityModifierTarget);
      EntityUtils.TryGetTransform(frame, entity, out data.Transform);
      EntityUtils.TryGetInputBuffer(frame, entity, out data.InputBuffer);
      // The hash sets are read from the state machine's collections, which is why they are filled
      // only inside this branch.
      if (EntityUtils.TryGetStateMachine(frame, entity, out data.StateMachine))
      {
        if (generateBehaviourHashSets)
        {
          frame.TryResolveHashSet(data.StateMachine->ExecutedBehaviours, out data.ExecutedBehaviours);
          frame.TryResolveHashSet(data.StateMachine->FinishedBehaviours, out data.FinishedBehaviours);
          data.HasCachedHashSets = true;
        }
      }

      EntityUtils.TryGetCustomAnimator(frame, entity, out data.CustomAnimator);
      EntityUtils.TryGetPhysicsBody(frame, entity, out data.PhysicsBody);
      EntityUtils.TryGetKinematicBody(frame, entity, out data.KinematicBody);
      EntityUtils.TryGetCombat(frame, entity, out data.Combat);
      EntityUtils.TryGetGrab(frame, entity, out data.Grab);

      return data;
    }
  }
}
