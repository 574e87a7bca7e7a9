/*
 * Assembles the PhysicsJoints3D component from an array of Joint3D_Prototype configs, then gives
 * each config a follow-up step after the entity prototype is materialized. Joints are appended in
 * array order, and OnEntityPrototypeMaterialized pairs each stored joint with the config at the
 * same index.
 */
namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  using Physics3D;
  using Quantum;

  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(PhysicsJoints3D))]
  public sealed class PhysicsJoints3D_Prototype : ComponentPrototype<PhysicsJoints3D>, IEntityPrototypeMaterializedListener {

    [DynamicCollection]
    public Joint3D_Prototype[] JointConfigs = new Joint3D_Prototype[0];

    /// <summary>
    /// The component is built locally and then set on the entity; the method returns true only for
    /// SetResult.ComponentAdded.
    /// </summary>
    public override bool AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PhysicsJoints3D result = default;
      Materialize(f, ref result, context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }

    /// <summary>
    /// Build the Physics Joint of the prototype and initialize it with all the property values.
    /// </summary>
    public void Materialize(FrameBase frame, ref PhysicsJoints3D result, in PrototypeMaterializationContext context) {
      // With no configs, result is left as received, and the entity gets a component holding no
      // joints.
      if (JointConfigs == null || JointConfigs.Length == 0) {
        return;
      }

      foreach (var jointConfig in JointConfigs) {
        // A fresh default joint per config is appended by AddJoint, keeping array order; a null
        // array element throws NullReferenceException on the call below.
        Physics3D.Joint3D joint = default;
        jointConfig.Materialize(frame, ref joint, context);

        result.AddJoint(frame, ref joint);
      }
    }
    /// <inheritdoc cref="IEntityPrototypeMaterializedListener.OnEntityPrototypeMaterialized"/>
    public unsafe void OnEntityPrototypeMaterialized(FrameBase f, EntityRef entity, EntityPrototypeRef prototypeRef) {
      if (JointConfigs == null || JointConfigs.Length == 0) {
        return;
      }
      // The joints pointer is indexed as joints + i, reaching jointCount joints in total.
      var joints = f.Unsafe.GetPointer<PhysicsJoints3D>(entity)->GetJoints(f, out var jointCount);
      Assert.Check(jointCount == JointConfigs.Length, jointCount, JointConfigs.Length);
      // The loop stops at the smaller count, so a mismatch flagged by the assert stays in bounds;
      // 2 configs and 4 joints touch only indices 0 and 1.
      for (var i = 0; i < JointConfigs.Length && i < jointCount; ++i) {
        JointConfigs[i].OnEntityPrototypeMaterializedJoint(f, entity, prototypeRef, joints + i);
      }
    }

    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
