/*
 * Behaviour configuration: a named joint preset, an offset with its operation, a footstep sound
 * cue at a frame, and enums for the entity a behaviour targets and for how facing direction
 * updates.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public struct ECBPreset
  {
    public HashString   ID;
    public HashString[] Joints;
  }

  [System.Serializable]
  public struct ECBOffset
  {
    public ECBOffsetOperation   Operation;
    [DrawWithLabel]
    public EntityVariable       Value;
  }
  
  public enum ECBOffsetOperation
  {
    None,
    Add,
    Set,
  }

  
  [System.Serializable]
  public struct BehaviourFootStepInfo
  {
    public int                              Frame;
    public HashString                       FootstepSFXEventID;
  }
  
  public enum BehaviourTargetEntity
  {
    /// <summary>
    /// Values are explicit and grouped by tens (0–2, 10–11, 20–21, 30–31, 40–41), so the number,
    /// not the position, identifies each target.
    /// </summary>
    Self                = 0,
    FindByIndex         = 1,
    LastSpawned         = 2,
    Owner               = 10,
    OriginalOwner       = 11,
    LastInstigator      = 20,
    LastVictim          = 21,
    Grabbing            = 30,
    Grabber             = 31,
    TriggerEnterEntity  = 40,
    TriggerExitEntity   = 41,
  }

  public enum FacingDirectionUpdateMode
  {
    None = 0,
    FromVelocity,
    FromInput,
  }
}
