/*
 * Describes one hit box: its type, priority, joint, radius and rectangle, its cached and tracked
 * positions, and a list of attack data IDs kept in frame memory. TryGetAttackData walks that list
 * and returns the first attack data whose targeting rules and conditions accept a pair of combat
 * entities. The Is helpers group the hit box types.
 */
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct HitBox {
    [FieldOffset(16)]
    public QBoolean Active;
    /// <summary>
    /// Raw frame pointer to the ID list; read and write it through AttackDatas, which wraps it as a
    /// QListPtr&lt;int&gt;.
    /// </summary>
    [FieldOffset(24)]
    [FramePrinter.PtrQListAttribute(typeof(int))]
    private Ptr AttackDatasPtr;
    [FieldOffset(40)]
    public FPVector2 CacheGlobalOffset;
    [FieldOffset(104)]
    public FPVector3 CacheLocalOffset;
    [FieldOffset(56)]
    public FPVector2 CachePoint;
    [FieldOffset(72)]
    public FPVector2 CurrentPosition;
    [FieldOffset(4)]
    public HitBoxType HitBoxType;
    [FieldOffset(8)]
    public int ID;
    [FieldOffset(20)]
    public QBoolean Interpolate;
    [FieldOffset(12)]
    public int JointID;
    [FieldOffset(88)]
    public FPVector2 PreviousPosition;
    [FieldOffset(0)]
    public HitBoxPriority Priority;
    [FieldOffset(32)]
    public FP Radius;
    [FieldOffset(128)]
    public SimpleAABB RectArea;

    public Quantum.Collections.QListPtr<int> AttackDatas {
      get => new Quantum.Collections.QListPtr<int>(AttackDatasPtr);
      set => AttackDatasPtr = value.Ptr;
    }

    /// <summary>
    /// Copies the struct's bytes in one buffer, so the attack data list goes out only as its
    /// pointer value.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(HitBox));
    }
    /// <summary>
    /// Hashes the list pointer rather than its entries, and each enum as its int value.
    /// </summary>
    public override int GetHashCode() {
      var hash = 313;
      hash = hash * 31 + Active.GetHashCode();
      hash = hash * 31 + AttackDatasPtr.GetHashCode();
      hash = hash * 31 + CacheGlobalOffset.GetHashCode();
      hash = hash * 31 + CacheLocalOffset.GetHashCode();
      hash = hash * 31 + CachePoint.GetHashCode();
      hash = hash * 31 + CurrentPosition.GetHashCode();
      hash = hash * 31 + (int)HitBoxType;
      hash = hash * 31 + ID.GetHashCode();
      hash = hash * 31 + Interpolate.GetHashCode();
      hash = hash * 31 + JointID.GetHashCode();
      hash = hash * 31 + PreviousPosition.GetHashCode();
      hash = hash * 31 + (int)Priority;
      hash = hash * 31 + Radius.GetHashCode();
      hash = hash * 31 + RectArea.GetHashCode();
      return hash;
    }
		
    /// <summary>
    /// Tries to get an attack data if the conditions are met.
    /// </summary>
    /// <param name="frame"> Current frame. </param>
    /// <param name="check"> The check (the one doing the hitbox).</param>
    /// <param name="target"> The entity that the attackdata applies to. </param>
    /// <param name="attackData"> The reference to the attackdata</param>
    public bool TryGetAttackData(Frame frame, CombatEntity check, CombatEntity target, out AttackData attackData) {
      attackData = default;
      // An unresolvable list, or a check entity without CombatData, returns false and leaves
      // attackData at default.
      if (!frame.TryResolveList(AttackDatas, out var attackDatasIDs))
        return false;
      if (check.CombatData == null)
        return false;
      // List order matters: the first ID that passes every filter wins, and IDs that the check's
      // CombatData cannot resolve are skipped.
      for (var j = 0; j < attackDatasIDs.Count; j++) {
          var checkID = attackDatasIDs[j];
          if (!check.CombatData.TryGetAttackData(frame, checkID, out var checkAttackData))
              continue;

          // A target without a PhysicsBody passes both the grounded-only and the airborne-only
          // filters, and grounded-only takes precedence when both flags are set.
          if (checkAttackData.OnlyHitGroundedTargets) {
              if (target.PhysicsBody != null && !target.PhysicsBody->Grounded)
                  continue;
          } else if (checkAttackData.OnlyHitAirborneTargets && target.PhysicsBody != null && target.PhysicsBody->Grounded)
              continue;

          // OnlyHitOwner accepts only the check's original owner, and OnlyHitOwned accepts only
          // entities whose original owner is the check.
          if (checkAttackData.OnlyHitOwner && target.Entity != check.GameEntity->OriginalOwner)
              continue;
          if (checkAttackData.OnlyHitOwned && check.Entity != target.GameEntity->OriginalOwner)
              continue;
          if (checkAttackData.HasConditions) {
            // Conditions are evaluated on the check entity's data, not on the target's.
            var checkData = CachedEntityData.Create(frame, check.Entity);
            if (!AdvancedCondition.EvaluateMultiple(frame, checkData, checkAttackData.LogicalOperator, checkAttackData.Conditions))
              continue;
          }

          attackData = checkAttackData;
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns true if hitbox is legacy or grab
    /// </summary>
    public bool IsDefault() {
      // Default, Grab and HitGrab all count as default.
      return HitBoxType == HitBoxType.Default || HitBoxType == HitBoxType.Grab || HitBoxType == HitBoxType.HitGrab;
    }
    
    /// <summary>
    /// Returns true if this is a reflect or redirect hitbox
    /// </summary>
    public bool IsReflectOrRedirect() {
      return HitBoxType == HitBoxType.Reflect || HitBoxType == HitBoxType.Redirect;
    }
  }
}
