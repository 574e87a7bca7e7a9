using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="PhysicsCallbacks2D_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(PhysicsCallbacks2D_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.PhysicsCallbacks2D"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.PhysicsCallbacks2D))]
  public sealed unsafe partial class PhysicsCallbacks2D_Prototype : ComponentPrototype {
    /// <summary>
    /// This prototype does not derive from the generic base, so its component type is stated here.
    /// </summary>
    public override System.Type ComponentType => typeof(PhysicsCallbacks2D);
    public CallbackFlags_Wrapper CallbackFlags;

    /// <summary>
    /// The component goes through the physics API and is not set directly, so flag changes reset
    /// the stored callback list.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // With no 2D physics engine in the context nothing is added, yet true is still returned.
      if (f.Context.Physics2D != null) {
        f.Physics2D.SetCallbacks(entity, (CallbackFlags)CallbackFlags);
      }
      // Always reports success, even if no component was added or an existing one was only
      // updated.
      return true;
    }
    
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }

  /// <summary>
  /// <seealso cref="PhysicsCallbacks3D_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(PhysicsCallbacks3D_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.PhysicsCallbacks3D"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.PhysicsCallbacks3D))]
  public sealed unsafe partial class PhysicsCallbacks3D_Prototype : ComponentPrototype {
    public override System.Type ComponentType => typeof(PhysicsCallbacks3D);
    public CallbackFlags_Wrapper CallbackFlags;

    /// <summary>
    /// The component goes through the physics API and is not set directly, so flag changes reset
    /// the stored callback list.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      // With no 3D physics engine in the context nothing is added, yet true is still returned.
      if (f.Context.Physics3D != null) {
        f.Physics3D.SetCallbacks(entity, (CallbackFlags)CallbackFlags);
      }
      return true;
    }
    
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
