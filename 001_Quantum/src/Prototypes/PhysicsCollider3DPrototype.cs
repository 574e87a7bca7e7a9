/*
 * Creates a PhysicsCollider3D from a shape config, a physics material reference, a layer and a
 * trigger flag. Materialize builds a Shape3D from the config, finds the material asset by id and
 * hands both to PhysicsCollider3D.Create, replacing result entirely. AddToEntity sets the created
 * collider on the entity and returns true only for a newly added component.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="PhysicsCollider3D_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(PhysicsCollider3D_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.PhysicsCollider3D"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.PhysicsCollider3D))]
  public sealed unsafe partial class PhysicsCollider3D_Prototype : ComponentPrototype<Quantum.PhysicsCollider3D> {
    public Shape3DConfig ShapeConfig;
    public AssetRefPhysicsMaterial PhysicsMaterial;
    [Layer]
    public Int32 Layer = 0;
    public Boolean IsTrigger = false;
    public void Materialize(FrameBase frame, ref PhysicsCollider3D result) {
      Shape3D materializedShapeConfig = ShapeConfig.CreateShape(frame);
      PhysicsMaterial materializedPhysicsMaterial = frame.FindAsset<PhysicsMaterial>(PhysicsMaterial.Id);
      // Assigning result overwrites whatever the caller passed in, so AddToEntity's default value
      // is never used.
      result = PhysicsCollider3D.Create(frame,  materializedShapeConfig, materializedPhysicsMaterial, IsTrigger, Layer);
      // Persistence is read from the raw _isPersistent field, which must equal 1. A persistent
      // compound is freed after Create has used it, and other shapes are left alone.
      if (materializedShapeConfig._type == Shape3DType.Compound && materializedShapeConfig.Compound._isPersistent == 1) {
        materializedShapeConfig.Compound.FreePersistent(frame, true);
      }
    }
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PhysicsCollider3D component = default;
      Materialize(f, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
