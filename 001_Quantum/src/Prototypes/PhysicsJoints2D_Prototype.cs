/*
 * Builds the PhysicsJoints2D component from an array of Joint2D_Prototype configs, then runs each
 * config's follow-up step once the entity prototype has been materialized. Materialize appends
 * joints in array order, and OnEntityPrototypeMaterialized relies on that order to pair each
 * stored joint with its config by index.
 */
namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  using Physics2D;
  using Quantum;

  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(PhysicsJoints2D))]
  public sealed class PhysicsJoints2D_Prototype : ComponentPrototype<PhysicsJoints2D>, IEntityPrototypeMaterializedListener {

    [DynamicCollection]
    public Joint2D_Prototype[] JointConfigs = new Joint2D_Prototype[0];

    /// <summary>
    /// Builds the component in a local value and then sets it on the entity; only a SetResult of
    /// ComponentAdded returns true.
    /// </summary>
    public override bool AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PhysicsJoints2D result = default;
      Materialize(f, ref result, context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }

    /// <summary>
    /// Build the Physics Joint of the prototype and initialize it with all the property values.
    /// </summary>
    public void Materialize(FrameBase frame, ref PhysicsJoints2D result, in PrototypeMaterializationContext context) {
      // A null or empty array leaves result unchanged, so AddToEntity sets a component with no
      // joints.
      if (JointConfigs == null || JointConfigs.Length == 0) {
        return;
      }

      foreach (var jointConfig in JointConfigs) {
        // Each joint starts from default and is appended with AddJoint in array order; a null
        // element makes the call below throw NullReferenceException.
        Physics2D.Joint joint = default;
        jointConfig.Materialize(frame, ref joint, context);

        result.AddJoint(frame, ref joint);
      }
    }
    /// <inheritdoc cref="IEntityPrototypeMaterializedListener.OnEntityPrototypeMaterialized"/>
    public unsafe void OnEntityPrototypeMaterialized(FrameBase f, EntityRef entity, EntityPrototypeRef prototypeRef) {
      if (JointConfigs == null || JointConfigs.Length == 0) {
        return;
      }
      // joints + i addresses the i-th stored joint, giving jointCount joints in total.
      var joints = f.Unsafe.GetPointer<PhysicsJoints2D>(entity)->GetJoints(f, out var jointCount);
      Assert.Check(jointCount == JointConfigs.Length, jointCount, JointConfigs.Length);
      // Bounded by both counts, so a mismatch reported by the assert stays within both; for
      // example, 3 configs and 2 joints visit only indices 0 and 1.
      for (var i = 0; i < JointConfigs.Length && i < jointCount; ++i) {
        JointConfigs[i].OnEntityPrototypeMaterializedJoint(f, entity, prototypeRef, joints + i);
      }
    }

    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
