/*
 * Holds the editable settings for one 2D physics joint and turns them into a Physics2D.Joint value
 * in two passes. Materialize first resolves the connected map entity. It then builds a distance,
 * spring or hinge joint from the fields that belong to the selected JointType, and finally writes
 * Enabled and UserTag. OnEntityPrototypeMaterializedJoint runs later on the joint already stored
 * in the component, and for spring joints recomputes stiffness and damping on it. The DrawIf
 * attributes tie which fields the inspector offers to JointType and the toggles, while Materialize
 * reads only the fields of the selected case plus StartDisabled and UserTag.
 */
namespace Quantum.Prototypes {
  using System;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  using Physics2D;
  using Quantum;

  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Joint))]
  public class Joint2D_Prototype : StructPrototype {
    [DisplayName("Type")]
    [Tooltip("The type of the joint, implying which constraints are applied.")]
    public JointType JointType = default;

    /// <summary>
    /// Inverted into joint.Enabled at the end of Materialize, after the joint has been created, so
    /// it applies to every case including the default one.
    /// </summary>
    [Tooltip("If the joint should be materialized with Enabled set to false, not being considered by the Physics Engine.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public bool StartDisabled = false;

    /// <summary>
    /// Copied unchanged onto the joint after creation; nothing in this class interprets the value.
    /// </summary>
    [Tooltip("A numerical tag that can be used to identify a joint or a group of joints.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public Int32 UserTag = 0;

    /// <summary>
    /// Resolved to an EntityRef by PrototypeValidator.FindMapEntity during Materialize and handed
    /// to every CreateJoint call, not stored here as an entity reference.
    /// </summary>
    [Tooltip("A Map Entity that the joint might be connected to.\\nThe entity must have at least a Transform2D component.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public MapEntityId ConnectedEntity = default;

    [Tooltip("The anchor point to which the joint connects to.\\nIf a Connected Entity is provided, this represents an offset in its local space. Otherwise, the connected anchor is a position in world space.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public FPVector2 ConnectedAnchor = default;

    [Tooltip("The anchor offset, in the local space of this joint entity's transform.\\nThis is the point considered for the joint constraints and where the forces will be applied in the joint entity's body.")]
    [DrawIf(nameof(JointType), 0L, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
    public FPVector2 Anchor = default;

    /// <summary>
    /// Read only for spring joints, in both Materialize and OnEntityPrototypeMaterializedJoint,
    /// where it is combined with DampingRatio and the bodies to derive stiffness and damping.
    /// </summary>
    [Tooltip("The frequency in Hertz (Hz) at which the spring joint will attempt to oscillate.\\nTypical values are below half the frequency of the simulation.")]
    [DrawIf(nameof(JointType), 2L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP Frequency = default;

    /// <summary>
    /// The Range attribute bounds the inspector slider; Materialize forwards the value without
    /// clamping it.
    /// </summary>
    [Tooltip("A dimensionless value representing the damper capacity of suppressing the spring oscillation, typically between 0 and 1.")]
    [Range(0.0f, 2.0f)]
    [DrawIf(nameof(JointType), 2L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP DampingRatio = default;

    /// <summary>
    /// Forwarded as the spring's distance argument exactly as stored; the inspector ties its
    /// editability to AutoConfigureDistance.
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
    /// When false, Materialize passes default(NullableFP) for both bounds, so whatever LowerAngle
    /// and UpperAngle hold is ignored.
    /// </summary>
    [Tooltip("If the relative angle between the joint transform and its connected anchor should be limited by the hinge joint.\\nSet this checkbox to configure the lower and upper limiting angles.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public bool UseAngleLimits = false;

    [Degrees]
    [Tooltip("The lower limiting angle of the allowed arc of rotation around the connected anchor, in degrees.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(UseAngleLimits), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP LowerAngle = default;

    [Degrees]
    [Tooltip("The upper limiting  angle of the allowed arc of rotation around the connected anchor, in degrees.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(UseAngleLimits), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP UpperAngle = default;

    /// <summary>
    /// Gates both MotorSpeed and MaxMotorTorque in Materialize: when false both hinge arguments
    /// become default(NullableFP).
    /// </summary>
    [Tooltip("If the hinge joint uses a motor.\\nSet this checkbox to configure the motor speed and max torque.")]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public bool UseMotor = false;

    [Degrees]
    [Tooltip("The speed at which the hinge motor will attempt to rotate, in angles per second.")]
    [DrawIf(nameof(UseMotor), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public FP MotorSpeed = default;

    /// <summary>
    /// Forwarded with no unit conversion when UseMotor is set, unlike the angle and speed fields,
    /// which are converted to radians.
    /// </summary>
    [Tooltip("The maximum torque produced by the hinge motor in order to achieve the target motor speed.\\nLeave this checkbox unchecked and the motor toque should not be limited.")]
    [DrawIf(nameof(UseMotor), 1L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    [DrawIf(nameof(JointType), 3L, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public NullableFP MaxMotorTorque = default;

    /// <summary>
    /// Build the Physics Joint of the prototype an initialize it with all the property values.
    /// </summary>
    public unsafe void Materialize(FrameBase frame, ref Physics2D.Joint joint, in PrototypeMaterializationContext context) {
      // connectedEntityRef is filled here because every case below passes it to CreateJoint, and
      // the spring case also looks up its body.
      PrototypeValidator.FindMapEntity(ConnectedEntity, context, out var connectedEntityRef);

      // Each case replaces joint wholesale with a newly created value, so anything set on the
      // incoming joint before this call is lost.
      switch (JointType) {
      case JointType.DistanceJoint:
        // Distance joints need only the bounds, the connected entity and the two anchors; no body
        // lookup is made for them.
        joint = Physics2D.DistanceJoint.CreateJoint(
          minDistance: MinDistance,
          maxDistance: MaxDistance,
          connectedEntity: connectedEntityRef,
          anchor: Anchor,
          connectedAnchor: ConnectedAnchor
        );
        break;
      case JointType.SpringJoint:
        // Computes proper stiffness and damping values according to the damping ratio and frequency also considering the masses of the bodies
        FP stiffness;
        FP damping;
        // The entity's own body is required to derive stiffness; without it the else branch falls
        // back to default values.
        if (frame.Unsafe.TryGetPointer<PhysicsBody2D>(context.Entity, out var selfBody)) {
          // The connected body is optional: the lookup's result is not checked and connectedBody
          // is passed on in either case.
          frame.Unsafe.TryGetPointer<PhysicsBody2D>(connectedEntityRef, out var connectedBody);
          Physics2D.SpringJoint.ComputeStiffness(Frequency, DampingRatio, selfBody, connectedBody, out stiffness, out damping);
        } else {
          // Reports the missing body through Assert.Check, then leaves stiffness and damping at
          // default so that a joint is still created.
          Assert.Check(false, "Trying to materialize a joint on an entity that does not have a physics body: {0}", context.Entity);
          stiffness = default;
          damping = default;
        }

        joint = Physics2D.SpringJoint.CreateJoint(
          spring: stiffness,
          damper: damping,
          distance: Distance,
          connectedEntity: connectedEntityRef,
          anchor: Anchor,
          connectedAnchor: ConnectedAnchor
        );
        break;
      case JointType.HingeJoint:
        // Inspector degrees become radians here: with UseAngleLimits on and LowerAngle -45,
        // lowerAngle holds -45 * Deg2Rad, about -0.7854; with it off the result is
        // default(NullableFP) whatever LowerAngle holds.
        var lowerAngle = UseAngleLimits ? (NullableFP)(LowerAngle * FP.Deg2Rad) : default(NullableFP);
        var upperAngle = UseAngleLimits ? (NullableFP)(UpperAngle * FP.Deg2Rad) : default(NullableFP);
        // With UseMotor on, a MotorSpeed of 180 becomes about 3.1416 radians per second.
        var motorSpeed = UseMotor ? (NullableFP)(MotorSpeed * FP.Deg2Rad) : default(NullableFP);

        // Arguments are positional, so their order must match HingeJoint.CreateJoint's parameter
        // list.
        joint = Physics2D.HingeJoint.CreateJoint(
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
        // Any other JointType value yields a default joint, which still receives Enabled and
        // UserTag below.
        joint = default;
        break;
      }

      // Written after the switch because every case overwrites joint, so values set earlier would
      // be discarded.
      joint.Enabled      = !StartDisabled;
      joint.UserTag      = UserTag;
    }
    /// <summary>
    /// Called once per joint by PhysicsJoints2D_Prototype, with a pointer to the joint stored at
    /// this config's index. For spring joints it recomputes stiffness in place from Frequency and
    /// DampingRatio, taking the connected entity from the stored joint rather than resolving
    /// ConnectedEntity again. Other joint types are left unchanged.
    /// </summary>
    public unsafe void OnEntityPrototypeMaterializedJoint(FrameBase f, EntityRef entity, EntityPrototypeRef prototypeRef, Joint* joint) {
      // Checks the index pairing: the joint in this slot must have this config's type, otherwise
      // the configs and the stored joints are out of step.
      Assert.Check(joint->Type   == JointType, joint->Type, JointType);
      if (JointType == JointType.SpringJoint) {
        // Computes proper stiffness and damping values according to the damping ratio and frequency also considering the masses of the bodies
        if (f.Unsafe.TryGetPointer<PhysicsBody2D>(entity, out var body)) {
          // As in Materialize, this lookup's result is not checked before connectedBody is passed
          // to SetStiffness.
          f.Unsafe.TryGetPointer<PhysicsBody2D>(joint->ConnectedEntity, out var connectedBody);
          joint->SpringJoint.SetStiffness(Frequency, DampingRatio, body, connectedBody);
        } else {
          Assert.Check(false, "Trying to materialize a joint on an entity that does not have a physics body: {0}", entity);
        }
      }
    }

  }
}
