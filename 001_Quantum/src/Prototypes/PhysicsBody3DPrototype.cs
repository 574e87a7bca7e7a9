using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="PhysicsBody3D_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(PhysicsBody3D_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.PhysicsBody3D"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.PhysicsBody3D))]
  public sealed unsafe partial class PhysicsBody3D_Prototype : ComponentPrototype<Quantum.PhysicsBody3D> {
    /// <summary>
    /// This is the latest version of <see cref="Quantum.PhysicsBody3D"/>. The version is increased when a serialized field is added or order is chanced, see <c>EnsureVersionUpdated</c>.
    /// </summary>
    public const int BODY_PROTOTYPE_VERSION = 2;
    /// <summary>
    /// The prototype version, this value changes if serialized fields are added/removed/reordered. See <c>EnsureVersionUpdated</c>.
    /// Hidden from the inspector.
    /// </summary>
    [HideInInspector]
    public Int32 Version;
    /// <summary>
    /// The numeric default is cast straight to the flags enum, so changing flag values shifts what
    /// new prototypes start with.
    /// </summary>
    public PhysicsBody3D.ConfigFlagsWrapper Config = (PhysicsBody3D.ConfigFlags)58;
    public FP Mass = (FP)1;
    public FP Drag = FP._0_50;
    public FP AngularDrag = FP._0_50;
    public FPVector3 CenterOfMass = FPVector3.Zero;
    public RotationFreezeFlags_Wrapper RotationFreeze;
    /// <summary>
    /// GravityScale starts with no value set; the stored 1 is only used once the value is switched
    /// on.
    /// </summary>
    public NullableFP GravityScale = new NullableFP() { _hasValue = 0, _value = FP._1 };
    public void Materialize(FrameBase frame, ref PhysicsBody3D result) {
      // A version mismatch only logs a warning; the body is still built from the current fields.
      if (Version != BODY_PROTOTYPE_VERSION) {
        Log.Warn($"{nameof(PhysicsBody3D_Prototype)} version '{Version}' is not the latest '{BODY_PROTOTYPE_VERSION}', use EnsureVersionUpdated to upgrade.");
      }
      // Unlike the 2D body, the rotation freeze flags are passed on to the body.
      result.InitBody(Mass, Drag, AngularDrag, (PhysicsBody3D.ConfigFlags)Config, (RotationFreezeFlags)RotationFreeze, CenterOfMass, GravityScale);
    }
    /// <summary>
    /// Returns true only when the component is newly added; replacing an existing one gives false.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      PhysicsBody3D component = default;
      Materialize(f, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
