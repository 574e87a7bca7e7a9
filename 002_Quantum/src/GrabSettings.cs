/*
 * Grab configuration: grab behaviour modes, an entity's grab role, the joint that holds the
 * grabbed entity, facing direction, per-grabber offsets and grab-related variables.
 */
using Photon.Deterministic;

namespace Quantum
{
  public enum GrabMode
  {
    None = 0,
    InPlace,
    Carriable
  }

  public enum GrabState
  {
    None = 0,
    Grabbing,
    Grabbed
  }

  public enum GrabJoint
  {
    None = 0,
    GrabSlot,
    ItemSlot,
    Custom,
    ManualPosition
  }
  
  public enum GrabDirection
  {
    FaceTowardsGrabber = 0,
    FaceAgainstGrabber
  }
  
  [System.Serializable]
  public struct EntityGrabOffsetInfo
  {
    public HashString       GrabberID;
    public FPVector3        GrabPositionOffset;
    public FPVector3        GrabJointPositionOffset;
    public FPVector3        GrabJointRotationOffset;
    public bool             UseGrabFixedRotation;
  }
  
  /// <summary>
  /// Numbered by position: Grabbing is 5, ThrowDirectionX is 7 and HasItem is 11. The blank lines
  /// group members without affecting values.
  /// </summary>
  public enum GrabVariable
  {
    Active,
    CanBeGrabbed,
    CanEscapeGrab,
    GrabbableOnlyByOwner,
    RemainingFramesToEscape,
    
    Grabbing,
    Grabbed,

    ThrowDirectionX,
    ThrowDirectionY,
    StrongThrow,
    StrongUse,
    
    HasItem,
  }
}
