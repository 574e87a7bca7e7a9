/*
 * Holds the editable settings for one 3D physics joint and converts them into a Physics3D.Joint3D
 * in two passes. Materialize resolves the connected map entity, builds a distance, spring or hinge
 * joint from the fields of the selected JointType, and then writes Enabled and UserTag. The hinge
 * case also needs the frame, the owning entity and Axis at creation.
 * OnEntityPrototypeMaterializedJoint later works on the joint already stored in the component: it
 * recomputes spring stiffness and re-applies the hinge axis. The DrawIf attributes only drive what
 * the inspector offers; the runtime code selects fields by JointType.
 */
namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  using Physics3D;
  using Quantum;

  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Joint3D))]
  public class Joint3D_Prototype : StructPrototype {
    [Tooltip("The type of the joint, implying which constraints are applied.")]
    [DisplayName("Type")]
    public JointType3D JointType = default;

    /// <summary>
    /// Inverted into joint.Enabled after the switch, so it applies to every case, including the
    /// default one.
    /// </summary>
    [Tooltip("If the joint should be materialized with Enabled set to false, not being considered by the Physics Engine.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public bool StartDisabled = false;

    /// <summary>
    /// Copied as is onto the created joint; this class gives it no meaning.
    /// </summary>
    [Tooltip("A numerical tag that can be used to identify a joint or a group of joints.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public Int32 UserTag = 0;

    /// <summary>
    /// Turned into an EntityRef by PrototypeValidator.FindMapEntity inside Materialize, and that
    /// reference is what each CreateJoint call receives.
    /// </summary>
    [Tooltip("A Map Entity that the joint might be connected to.\\nThe entity must have at least a transform component.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public MapEntityId ConnectedEntity = default;

    [Tooltip("The anchor point to which the joint connects to.\\nIf a Connected Entity is provided, this represents an offset in its local space. Otherwise, the connected anchor is a position in world space.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public FPVector3 ConnectedAnchor = default;

    [Tooltip("The anchor offset, in the local space of this joint entity's transform.\\nThis is the point considered for the joint constraints and where the forces will be applied in the joint entity's body.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public FPVector3 Anchor = default;

    /// <summary>
    /// Read only for hinge joints, at two points: passed with the frame and entity to
    /// HingeJoint3D.CreateJoint, and set again through SetAxis in
    /// OnEntityPrototypeMaterializedJoint.
    /// </summary>
    [Tooltip("Axis around which the joint rotates, defined in the local space of the entity.\\nThe vector is normalized before set. If zeroed, FPVector3.Right is used instead.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FPVector3 Axis = default;

    /// <summary>
    /// Spring-only input that, together with DampingRatio and the bodies, produces stiffness and
    /// damping in both passes.
    /// </summary>
    [Tooltip("The frequency in Hertz (Hz) at which the spring joint will attempt to oscillate.\\nTypical values are below half the frequency of the simulation.")]
    [DrawIf(nameof(JointType), 2L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP Frequency = default;

    /// <summary>
    /// The Range attribute limits the inspector slider only; no clamping happens in this class.
    /// </summary>
    [Tooltip("A dimensionless value representing the damper capacity of suppressing the spring oscillation, typically between 0 and 1.")]
    [Range(0.0f, 2.0f)]
    [DrawIf(nameof(JointType), 2L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP DampingRatio = default;

    /// <summary>
    /// Passed as the spring's distance argument unchanged; the inspector makes its editability
    /// depend on AutoConfigureDistance.
    /// </summary>
    [Tooltip("The distance between the anchor points that the joint will attempt to maintain.")]
    [DrawIf(nameof(JointType), 2L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(AutoConfigureDistance), 0L, DrawIfCompareOperator.Equal, DrawIfHideType.ReadOnly)]
    public FP Distance = default;

    [Tooltip("Automatically configure the target Distance to be the current distance between the anchor points in the scene.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public bool AutoConfigureDistance = true;

    [Tooltip("The minimum distance between the anchor points that the joint will attempt to maintain.")]
    [DrawIf(nameof(JointType), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(AutoConfigureDistance), 0L, DrawIfCompareOperator.Equal, DrawIfHideType.ReadOnly)]
    public FP MinDistance = default;

    [Tooltip("The maximum distance between the anchor points that the joint will attempt to maintain.")]
    [DrawIf(nameof(JointType), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(AutoConfigureDistance), 0L, DrawIfCompareOperator.Equal, DrawIfHideType.ReadOnly)]
    public FP MaxDistance = default;

    /// <summary>
    /// When false, both hinge bounds are passed as default(NullableFP) and the stored angles are
    /// ignored.
    /// </summary>
    [Tooltip("If the relative angle between the joint transform and its connected anchor should be limited by the hinge joint.\\nSet this checkbox to configure the lower and upper limiting angles.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public bool UseAngleLimits = false;

    /// <summary>
    /// Entered in degrees and converted with FP.Deg2Rad in Materialize before reaching the hinge.
    /// </summary>
    [Tooltip("The lower limiting angle of the allowed arc of rotation around the connected anchor, in degrees.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(UseAngleLimits), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP LowerAngle = default;

    [Tooltip("The upper limiting  angle of the allowed arc of rotation around the connected anchor, in degrees.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(UseAngleLimits), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP UpperAngle = default;

    /// <summary>
    /// Controls both motor arguments in Materialize: when false, speed and max torque are each
    /// passed as default(NullableFP).
    /// </summary>
    [Tooltip("If the hinge joint uses a motor.\\nSet this checkbox to configure the motor speed and max torque.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public bool UseMotor = false;

    [Tooltip("The speed at which the hinge motor will attempt to rotate, in angles per second.")]
    [DrawIf(nameof(UseMotor), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP MotorSpeed = default;

    /// <summary>
    /// Forwarded unconverted when UseMotor is set; only the angle and speed fields go through
    /// Deg2Rad.
    /// </summary>
    [Tooltip("The maximum torque produced by the hinge motor in order to achieve the target motor speed.\\nLeave this checkbox unchecked and the motor toque should not be limited.")]
    [DrawIf(nameof(UseMotor), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public NullableFP MaxMotorTorque = default;

    /// <summary>
    /// Build the Physics Joint of the prototype an initialize it with all the property values.
    /// </summary>
    public unsafe void Materialize(FrameBase frame, ref Physics3D.Joint3D joint, in PrototypeMaterializationContext context) {
      // Resolved before the switch since every case passes connectedEntityRef to CreateJoint, and
      // the spring case also reads its body.
      PrototypeValidator.FindMapEntity(ConnectedEntity, context, out var connectedEntityRef);

      // Every case assigns a freshly created joint, overwriting whatever the caller passed in.
      switch (JointType) {
      case JointType3D.DistanceJoint:
        // Distance joints take only the bounds, the connected entity and the anchors; no physics
        // body is consulted.
        joint = Physics3D.DistanceJoint3D.CreateJoint(
          minDistance: MinDistance,
          maxDistance: MaxDistance,
          connectedEntity: connectedEntityRef,
          anchor: Anchor,
          connectedAnchor: ConnectedAnchor
        );
        break;
      case JointType3D.SpringJoint:
        // Computes proper stiffness and damping values according to the damping ratio and frequency also considering the masses of the bodies
        FP stiffness;
        FP damping;
        // The owning entity must have a body for stiffness to be derived; otherwise the else
        // branch uses default values.
        if (frame.Unsafe.TryGetPointer<PhysicsBody3D>(context.Entity, out var selfBody)) {
          // The connected body may be absent: the lookup result is ignored and connectedBody is
          // forwarded either way.
          frame.Unsafe.TryGetPointer<PhysicsBody3D>(connectedEntityRef, out var connectedBody);
          Physics3D.SpringJoint3D.ComputeStiffness(Frequency, DampingRatio, selfBody, connectedBody, out stiffness, out damping);
        } else {
          // Reports the missing body via Assert.Check and keeps stiffness and damping at default,
          // so the joint is still built.
          Assert.Check(false, "Trying to materialize a joint on an entity that does not have a physics body: {0}", context.Entity);
          stiffness = default;
          damping = default;
        }

        joint = Physics3D.SpringJoint3D.CreateJoint(
          spring: stiffness,
          damper: damping,
          distance: Distance,
          connectedEntity: connectedEntityRef,
          anchor: Anchor,
          connectedAnchor: ConnectedAnchor
        );
        break;
      case JointType3D.HingeJoint:
        // With UseAngleLimits on and UpperAngle 90, upperAngle holds 90 * Deg2Rad, about 1.5708
        // radians; with it off the result is default(NullableFP) regardless of the field.
        var lowerAngle = UseAngleLimits ? (NullableFP)(LowerAngle * FP.Deg2Rad) : default(NullableFP);
        var upperAngle = UseAngleLimits ? (NullableFP)(UpperAngle * FP.Deg2Rad) : default(NullableFP);
        // A MotorSpeed of 360 with UseMotor on becomes about 6.2832 radians per second.
        var motorSpeed = UseMotor ? (NullableFP)(MotorSpeed * FP.Deg2Rad) : default(NullableFP);

        // Unlike the 2D hinge, creation here also receives the frame, the owning entity and Axis,
        // ahead of the same angle, motor and anchor arguments.
        joint = Physics3D.HingeJoint3D.CreateJoint(
          frame,
          context.Entity,
          Axis,
          lowerAngle,
          upperAngle,
          motorSpeed,
          UseMotor ? MaxMotorTorque : default(NullableFP),
          connectedEntityRef,
          Anchor,
          ConnectedAnchor
        );
        break;
      default:
        // Unmatched JointType values produce a default joint, which still gets Enabled and UserTag
        // below.
        joint = default;
        break;
      }

      // Must follow the switch because each case replaces joint entirely.
      joint.Enabled      = !StartDisabled;
      joint.UserTag      = UserTag;
    }
    /// <summary>
    /// Invoked per joint by PhysicsJoints3D_Prototype with a pointer to the joint stored at this
    /// config's index. Spring joints get their stiffness recomputed from Frequency and DampingRatio
    /// using the connected entity held by the joint. Hinge joints have Axis applied again through
    /// SetAxis.
    /// </summary>
    public unsafe void OnEntityPrototypeMaterializedJoint(FrameBase f, EntityRef entity, EntityPrototypeRef prototypeRef, Joint3D* joint) {
      // The joint in this slot must match this config's type; a mismatch means configs and stored
      // joints are out of step.
      Assert.Check(joint->Type   == JointType, joint->Type, JointType);
      // Only spring and hinge joints have a second step; distance joints and any other value fall
      // through unchanged.
      switch (JointType) {
      case Quantum.Physics3D.JointType3D.SpringJoint:
      // Computes proper stiffness and damping values according to the damping ratio and frequency also considering the masses of the bodies
        if (f.Unsafe.TryGetPointer<PhysicsBody3D>(entity, out var body)) {
          // This lookup's result is not checked; connectedBody is passed to SetStiffness
          // regardless.
          f.Unsafe.TryGetPointer<PhysicsBody3D>(joint->ConnectedEntity, out var connectedBody);
          joint->SpringJoint.SetStiffness(Frequency, DampingRatio, body, connectedBody);
        } else {
          Assert.Check(false, "Trying to materialize a joint on an entity that does not have a physics body: {0}", entity);
        }
        break;
      case Quantum.Physics3D.JointType3D.HingeJoint:
        // Re-applies Axis on the stored joint using the frame and entity of this pass.
        joint->HingeJoint.SetAxis(f, entity, Axis, true);
        break;
      }
    }
  }
}
