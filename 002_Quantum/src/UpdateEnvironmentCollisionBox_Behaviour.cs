/*
 * On execution, rebuilds the physics body's environment collision box. It clears the cache, sets
 * whether the root serves as the bottom, takes the extents either from a preset ID or from four
 * per-entity variables, applies the four edge offsets, and then recomputes the box with ECB.Update
 * using the body's physics data. Exiting the state clears the cache again. Nothing happens when
 * the physics data asset cannot be found.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  [System.Serializable]
  public class UpdateEnvironmentCollisionBox_Behaviour : StateBehaviour
  {
    /// <summary>
    /// FromPreset uses only PresetID, while Manual uses the Top, Bottom, Left and Right variables;
    /// the DrawIf attributes show just the fields of the chosen mode.
    /// </summary>
    public enum ECBUpdateMode { FromPreset, Manual }
    
    public ECBUpdateMode UpdateMode;
    public bool UseRootAsBottom;
    
    [DrawIf(nameof(UpdateMode), (long) ECBUpdateMode.FromPreset)]
    public HashString PresetID;
    
    [DrawIf(nameof(UpdateMode), (long) ECBUpdateMode.Manual)][DrawWithLabel]
    public EntityVariable Top;
    [DrawIf(nameof(UpdateMode), (long) ECBUpdateMode.Manual)][DrawWithLabel]
    public EntityVariable Bottom;
    [DrawIf(nameof(UpdateMode), (long) ECBUpdateMode.Manual)][DrawWithLabel]
    public EntityVariable Left;
    [DrawIf(nameof(UpdateMode), (long) ECBUpdateMode.Manual)][DrawWithLabel]
    public EntityVariable Right;

    public ECBOffset TopOffset;
    public ECBOffset BottomOffset;
    public ECBOffset LeftOffset;
    public ECBOffset RightOffset;
    
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected unsafe override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (!frame.TryFindAsset<AssetRefPhysicsData, PhysicsData>(targetEntityData.PhysicsBody->DefaultPhysicsData, out var physicsData))
        return;

      // Clearing first ensures that only the values written below are cached for this execution.
      targetEntityData.PhysicsBody->ECB.ClearCache();
      
      targetEntityData.PhysicsBody->ECB.RootAsBottom = UseRootAsBottom;
      
      switch (UpdateMode)
      {
        case ECBUpdateMode.FromPreset:
          targetEntityData.PhysicsBody->ECB.PresetID = PresetID.Hash;
          break;
        case ECBUpdateMode.Manual:
          // Manual extents are stored as single-axis vectors: Top and Bottom as Y values and Left
          // and Right as X values, so a Top of 2 becomes (0, 2).
          targetEntityData.PhysicsBody->ECB.CacheTop = new FPVector2(0, Top.GetValue(frame, targetEntityData));
          targetEntityData.PhysicsBody->ECB.CacheBottom = new FPVector2(0, Bottom.GetValue(frame, targetEntityData));
          targetEntityData.PhysicsBody->ECB.CacheLeft = new FPVector2(Left.GetValue(frame, targetEntityData), 0);
          targetEntityData.PhysicsBody->ECB.CacheRight = new FPVector2(Right.GetValue(frame, targetEntityData), 0);
          break;
      }

      // Offsets are applied in both modes. Each value is read per entity and paired with its
      // operation.
      targetEntityData.PhysicsBody->ECB.TopOffset =
        new RuntimeECBOffset(TopOffset.Value.GetValue(frame, targetEntityData), TopOffset.Operation);
      targetEntityData.PhysicsBody->ECB.BottomOffset =
        new RuntimeECBOffset(BottomOffset.Value.GetValue(frame, targetEntityData), BottomOffset.Operation);
      targetEntityData.PhysicsBody->ECB.LeftOffset =
        new RuntimeECBOffset(LeftOffset.Value.GetValue(frame, targetEntityData), LeftOffset.Operation);
      targetEntityData.PhysicsBody->ECB.RightOffset =
        new RuntimeECBOffset(RightOffset.Value.GetValue(frame, targetEntityData), RightOffset.Operation);
      
      // Update runs last so it sees the mode, extents and offsets set above.
      targetEntityData.PhysicsBody->ECB.Update(frame, physicsData, targetEntityData.GameEntity, targetEntityData.PhysicsBody);
    }

    protected unsafe override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      // Clearing on exit keeps this state's cached extents from carrying over into the next state.
      targetEntityData.PhysicsBody->ECB.ClearCache();
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }
}
