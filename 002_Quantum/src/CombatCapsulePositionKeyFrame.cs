/*
 * Keyframed 2D positions for combat capsules, an enum for joint-following or manual placement, and
 * a polygon vertex with an angle.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public struct CombatCapsulePositionKeyFrame
  {
    public int       Frame;
    public FPVector2 Position;
  }
  
  public enum CombatCapsulePointSetupType
  {
    FollowJoint,
    ManualPosition
  }

  public struct PolygonVertex
  {
    public FPVector2 position;
    public FP        angle;
  }
}
