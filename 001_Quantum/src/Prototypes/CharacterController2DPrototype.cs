using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="CharacterController2D_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(CharacterController2D_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.CharacterController2D"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.CharacterController2D))]
  public sealed unsafe partial class CharacterController2D_Prototype : ComponentPrototype<Quantum.CharacterController2D> {
    public AssetRefCharacterController2DConfig Config;
    /// <summary>
    /// Looks up the config asset from the reference and passes it to Init for the controller's
    /// starting state.
    /// </summary>
    public void Materialize(FrameBase frame, ref CharacterController2D result) {
      result.Init(frame, AssetRefCharacterController2DConfigExt.FindAsset(frame, Config));
    }
    /// <summary>
    /// Returns true only when the component is newly added; replacing an existing one gives false.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      CharacterController2D component = default;
      Materialize(f, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
