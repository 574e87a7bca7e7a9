using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="Transform2DVertical_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(Transform2DVertical_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.Transform2DVertical"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.Transform2DVertical))]
  public sealed unsafe partial class Transform2DVertical_Prototype : ComponentPrototype<Quantum.Transform2DVertical> {
    public FP Position;
    public FP Height;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Transform2DVertical component = default;
      Materialize(f, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Both values are copied unchanged.
    /// </summary>
    public void Materialize(FrameBase frame, ref Transform2DVertical result) {
      result.Position = Position;
      result.Height = Height;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
