using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="Transform2D_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(Transform2D_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.Transform2D"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.Transform2D))]
  public sealed unsafe partial class Transform2D_Prototype : ComponentPrototype<Quantum.Transform2D> {
    public FPVector2 Position;
    [Degrees()]
    public FP Rotation;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Transform2D component = default;
      Materialize(f, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    /// <summary>
    /// The position is copied as is; only the rotation needs converting.
    /// </summary>
    public void Materialize(FrameBase frame, ref Transform2D result) {
      result.Position = Position;
      // Degrees become radians in 16.16 fixed point: the raw product has 32 fractional bits, and
      // shifting by 16 brings it back to 16. For example 180 degrees times about 0.01745 gives
      // about 3.1416.
      result.Rotation.RawValue = (Rotation.RawValue * FP.Deg2Rad.RawValue) >> 16;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
