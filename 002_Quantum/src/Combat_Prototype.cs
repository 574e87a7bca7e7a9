/*
 * Turns inspector data into the main Combat component. Materialize copies flags and fixed-point
 * timers, resolves several map entity ids into EntityRefs, and materializes the nested filter, hit
 * info and box-rectangle prototypes in place. It also turns the three arrays into frame-allocated
 * lists. Because those lists come from frame.AllocateList, the frame passed in must be the one
 * that will own the component, which AddToEntity guarantees by passing its own frame.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.Combat))]
    public sealed class Combat_Prototype : ComponentPrototype<Combat> {
      /// <summary>
      /// Each map id is resolved into an EntityRef in array order. An empty array leaves the
      /// component's list at its default, so no list is allocated.
      /// </summary>
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public MapEntityId[] EntitiesHit = new MapEntityId[0];
      public QBoolean        Active;
      public MapEntityId     Entity;
      [HideInInspectorAttribute()]
      public AssetRefCombatData CombatData;
      /// <summary>
      /// This and the other nested prototype fields start unset. Materialize calls their
      /// Materialize without a null check, so they must be assigned before AddToEntity runs.
      /// </summary>
      [HideInInspectorAttribute()]
      public EntityHitFilter_Prototype HitFilter;
      [HideInInspectorAttribute()]
      public QBoolean KnockedOut;
      [HideInInspectorAttribute()]
      public QBoolean IsDown;
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public HitBox_Prototype[] HitBoxes = new HitBox_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public HurtBox_Prototype[] HurtBoxes = new HurtBox_Prototype[0];
      [HideInInspectorAttribute()]
      public FP             HitLagFrames;
      [HideInInspectorAttribute()]
      public FP             HitStunFrames;
      [HideInInspectorAttribute()]
      public FP WeightForKnockback;
      [HideInInspectorAttribute()]
      public HitInfo_Prototype LastInflictedHit;
      [HideInInspectorAttribute()]
      public HitInfo_Prototype LastReceivedHit;
      [HideInInspectorAttribute()]
      public SimpleAABB_Prototype RedirectAndReflectRect;
      [HideInInspectorAttribute()]
      public SimpleAABB_Prototype HitBoxesRect;
      [HideInInspectorAttribute()]
      public SimpleAABB_Prototype HurtBoxesRect;
      [HideInInspectorAttribute()]
      public QBoolean IsIntangible;
      [HideInInspectorAttribute()]
      public FP IntangibilityFrames;
      [HideInInspectorAttribute()]
      public QBoolean IsInvincible;
      [HideInInspectorAttribute()]
      public FP InvincibilityFrames;
      [HideInInspectorAttribute()]
      public QBoolean RedirectedByAnything;
      [HideInInspectorAttribute()]
      public QBoolean CanBeRedirected;
      [HideInInspectorAttribute()]
      public QBoolean CanBeReflected;
      [HideInInspectorAttribute()]
      public MapEntityId LastRedirector;
      [HideInInspectorAttribute()]
      public MapEntityId LastReflector;
      [HideInInspectorAttribute()]
      public FP RedirectAngle;
      [HideInInspectorAttribute()]
      public MapEntityId OwnerOverride;
      [HideInInspectorAttribute()]
      public QBoolean AffectedByFlinchlessHits;
      /// <summary>
      /// The only Int32 among the hit-lag fields. It sits next to the fixed-point HitLagFrames and
      /// both are copied independently.
      /// </summary>
      public Int32 HitlagFramesOverride;
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        Combat component = new Combat();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref Combat result, in PrototypeMaterializationContext context) {
        result.Active = this.Active;
        result.AffectedByFlinchlessHits = this.AffectedByFlinchlessHits;
        result.CanBeRedirected = this.CanBeRedirected;
        result.CanBeReflected = this.CanBeReflected;
        result.CombatData = this.CombatData;
        // Zero length gives result.EntitiesHit = default. For example, three ids give a list
        // created with capacity 3 that holds three EntityRefs in the same order.
        if (this.EntitiesHit.Length == 0) {
          result.EntitiesHit = default;
        } else {
          // AllocateList takes the target field and the expected count. The list is filled locally
          // and then assigned back to result.EntitiesHit.
          var list = frame.AllocateList(result.EntitiesHit, this.EntitiesHit.Length);
          for (Int32 i = 0; i < this.EntitiesHit.Length; ++i) {
            EntityRef value = default;
            PrototypeValidator.FindMapEntity(this.EntitiesHit[i], in context, out value);
            list.Add(value);
          }
          result.EntitiesHit = list;
        }
        PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
        if (this.HitBoxes.Length == 0) {
          result.HitBoxes = default;
        } else {
          // Each nested HitBox_Prototype materializes into a default HitBox before being added, so
          // a null element throws NullReferenceException.
          var list = frame.AllocateList(result.HitBoxes, this.HitBoxes.Length);
          for (Int32 i = 0; i < this.HitBoxes.Length; ++i) {
            HitBox value = default;
            this.HitBoxes[i].Materialize(frame, ref value, in context);
            list.Add(value);
          }
          result.HitBoxes = list;
        }
        // The rectangles, filter and hit infos are materialized by ref directly into the
        // component's fields, with no temporary copy.
        this.HitBoxesRect.Materialize(frame, ref result.HitBoxesRect, in context);
        this.HitFilter.Materialize(frame, ref result.HitFilter, in context);
        result.HitLagFrames = this.HitLagFrames;
        result.HitStunFrames = this.HitStunFrames;
        result.HitlagFramesOverride = this.HitlagFramesOverride;
        if (this.HurtBoxes.Length == 0) {
          result.HurtBoxes = default;
        } else {
          var list = frame.AllocateList(result.HurtBoxes, this.HurtBoxes.Length);
          for (Int32 i = 0; i < this.HurtBoxes.Length; ++i) {
            HurtBox value = default;
            this.HurtBoxes[i].Materialize(frame, ref value, in context);
            list.Add(value);
          }
          result.HurtBoxes = list;
        }
        this.HurtBoxesRect.Materialize(frame, ref result.HurtBoxesRect, in context);
        result.IntangibilityFrames = this.IntangibilityFrames;
        result.InvincibilityFrames = this.InvincibilityFrames;
        result.IsDown = this.IsDown;
        result.IsIntangible = this.IsIntangible;
        result.IsInvincible = this.IsInvincible;
        result.KnockedOut = this.KnockedOut;
        this.LastInflictedHit.Materialize(frame, ref result.LastInflictedHit, in context);
        this.LastReceivedHit.Materialize(frame, ref result.LastReceivedHit, in context);
        // LastRedirector, LastReflector and OwnerOverride are each resolved on their own through
        // the same context as Entity.
        PrototypeValidator.FindMapEntity(this.LastRedirector, in context, out result.LastRedirector);
        PrototypeValidator.FindMapEntity(this.LastReflector, in context, out result.LastReflector);
        PrototypeValidator.FindMapEntity(this.OwnerOverride, in context, out result.OwnerOverride);
        this.RedirectAndReflectRect.Materialize(frame, ref result.RedirectAndReflectRect, in context);
        result.RedirectAngle = this.RedirectAngle;
        result.RedirectedByAnything = this.RedirectedByAnything;
        result.WeightForKnockback = this.WeightForKnockback;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
