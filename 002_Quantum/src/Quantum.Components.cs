/*
 * Prototype for the AIVolume component, holding the fields shown in the inspector and turning them
 * into a live component on a frame. AddToEntity creates a default AIVolume, fills it with
 * Materialize and sets it on the entity. Materialize copies plain fields, converts the enum
 * wrappers implicitly, and resolves MapEntityId references to EntityRef through the
 * materialization context. The DrawIf attributes only decide which fields the inspector shows, and
 * Materialize copies every field whatever its visibility.
 */
namespace Quantum
{
  using Photon.Deterministic;

  namespace Prototypes
  {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.AIVolume))]
    public sealed class AIVolume_Prototype : ComponentPrototype<AIVolume>
    {
      public Quantum.QBoolean PreventDestroyOnStart;
      /// <summary>
      /// Hidden from the inspector, but Materialize still copies it into the component.
      /// </summary>
      [Quantum.Inspector.HideInInspectorAttribute()] public Quantum.QBoolean Disabled;
      [Quantum.Inspector.HideInInspectorAttribute()] public Quantum.MapEntityId Entity;
      public Quantum.Prototypes.VolumeType_Prototype VolumeType;
      public Quantum.Prototypes.VolumeMode_Prototype VolumeMode;
      /// <summary>
      /// Shown only while VolumeType.Value is below 5. Temporary uses the opposite test, greater
      /// than 4, so for any value exactly one of the two is visible.
      /// </summary>
      [Quantum.Inspector.DrawIfAttribute("VolumeType.Value", 5, Quantum.Inspector.DrawIfCompareOperator.Less, Quantum.Inspector.DrawIfHideType.Hide)]
      public System.Int32 Frames;
      public System.Int32 FrameDelay;
      [Quantum.Inspector.DrawIfAttribute("VolumeType.Value", 4, Quantum.Inspector.DrawIfCompareOperator.Greater, Quantum.Inspector.DrawIfHideType.Hide)]
      public Quantum.QBoolean Temporary;
      [Quantum.Inspector.HeaderAttribute("Difficulty")]
      public Quantum.Prototypes.Difficulties_Prototype VolumeDifficulty;
      /// <summary>
      /// Each chance field appears when its bit is set in VolumeDifficulty.Value. With Value 6,
      /// NormalChance (2) and HardChance (4) are shown, while EasyChance (1) and UnfairChance (8)
      /// stay hidden.
      /// </summary>
      [Quantum.Inspector.DrawIfAttribute("VolumeDifficulty.Value", 1, Quantum.Inspector.DrawIfCompareOperator.BitwiseAndNotEqualZero, Quantum.Inspector.DrawIfHideType.Hide)]
      public System.Int32 EasyChance;
      [Quantum.Inspector.DrawIfAttribute("VolumeDifficulty.Value", 2, Quantum.Inspector.DrawIfCompareOperator.BitwiseAndNotEqualZero, Quantum.Inspector.DrawIfHideType.Hide)]
      public System.Int32 NormalChance;
      [Quantum.Inspector.DrawIfAttribute("VolumeDifficulty.Value", 4, Quantum.Inspector.DrawIfCompareOperator.BitwiseAndNotEqualZero, Quantum.Inspector.DrawIfHideType.Hide)]
      public System.Int32 HardChance;
      [Quantum.Inspector.DrawIfAttribute("VolumeDifficulty.Value", 8, Quantum.Inspector.DrawIfCompareOperator.BitwiseAndNotEqualZero, Quantum.Inspector.DrawIfHideType.Hide)]
      public System.Int32 UnfairChance;
      [Quantum.Inspector.HeaderAttribute("Conditionals")]
      [Quantum.Inspector.DynamicCollectionAttribute()]
      public Quantum.MapEntityId[] ConditionalEntities = new Quantum.MapEntityId[0];
      public Quantum.QBoolean ConditionalState;
      public Quantum.QBoolean NeedsBoost;
      /// <summary>
      /// Shown only when NeedsBoost.Value equals 1. ItemID and VolumeDirection follow the same rule
      /// with NeedsItem and Directional.
      /// </summary>
      [Quantum.Inspector.DrawIfAttribute("NeedsBoost.Value", 1, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
      public System.Int32 BoostAmount;
      public Quantum.QBoolean NeedsItem;
      [Quantum.Inspector.DrawIfAttribute("NeedsItem.Value", 1, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
      public Quantum.QString64 ItemID;
      public Quantum.QBoolean Directional;
      [Quantum.Inspector.DrawIfAttribute("Directional.Value", 1, Quantum.Inspector.DrawIfCompareOperator.Equal, Quantum.Inspector.DrawIfHideType.Hide)]
      public Quantum.Prototypes.VolumeDirection_Prototype VolumeDirection;
      /// <summary>
      /// Returns true only when Set reports ComponentAdded, and false for any other SetResult.
      /// </summary>
      public override System.Boolean AddToEntity(Quantum.Core.FrameBase f, Quantum.EntityRef entity, in PrototypeMaterializationContext context)
      {
        AIVolume component = new AIVolume();
        this.Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set(entity, component) == Quantum.SetResult.ComponentAdded;
      }
      public void Materialize(Quantum.Frame frame, ref AIVolume result, in PrototypeMaterializationContext context)
      {
        result.BoostAmount = this.BoostAmount;
        // An empty array leaves the component's list at default, so nothing is allocated on the
        // frame.
        if (this.ConditionalEntities.Length == 0)
        {
          result.ConditionalEntities = default;
        }
        else
        {
          // Allocates a frame list with room for every configured entry, then appends one resolved
          // EntityRef for each MapEntityId in array order.
          var list_1 = frame.AllocateList(result.ConditionalEntities, this.ConditionalEntities.Length);
          for (System.Int32 i_1 = 0; i_1 < this.ConditionalEntities.Length; ++i_1)
          {
            Quantum.EntityRef item_1 = default;
            PrototypeValidator.FindMapEntity(this.ConditionalEntities[i_1], in context, out item_1);
            // The item is added on every pass, so list indices always match array indices.
            list_1.Add(item_1);
          }
          result.ConditionalEntities = list_1;
        }
        result.ConditionalState = this.ConditionalState;
        result.Directional = this.Directional;
        result.Disabled = this.Disabled;
        result.EasyChance = this.EasyChance;
        // Entity is resolved from its MapEntityId in the same way, writing straight into the
        // component field.
        PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
        result.FrameDelay = this.FrameDelay;
        result.Frames = this.Frames;
        result.HardChance = this.HardChance;
        result.ItemID = this.ItemID;
        result.NeedsBoost = this.NeedsBoost;
        result.NeedsItem = this.NeedsItem;
        result.NormalChance = this.NormalChance;
        result.PreventDestroyOnStart = this.PreventDestroyOnStart;
        result.Temporary = this.Temporary;
        result.UnfairChance = this.UnfairChance;
        result.VolumeDifficulty = this.VolumeDifficulty;
        result.VolumeDirection = this.VolumeDirection;
        result.VolumeMode = this.VolumeMode;
        result.VolumeType = this.VolumeType;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor)
      {
        ((Quantum.ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
