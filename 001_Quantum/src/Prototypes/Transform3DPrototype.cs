using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="Transform3D_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(Transform3D_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.Transform3D"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.Transform3D))]
  public sealed unsafe partial class Transform3D_Prototype : ComponentPrototype<Quantum.Transform3D> {
    public FPVector3 Position;
    [Degrees()]
    public FPVector3 Rotation;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Transform3D component = default;
      Materialize(f, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    /// <summary>
    /// The position is copied as is; the rotation is given as Euler angles in degrees.
    /// </summary>
    public void Materialize(FrameBase frame, ref Transform3D result) {
      result.Position = Position;
      // Converts the Euler angles in degrees into a quaternion, which is what the component
      // stores.
      result.Rotation = FPQuaternion.Euler(Rotation);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
