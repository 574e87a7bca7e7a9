/*
 * Per-frame edge grab box data with an optional rectangle override, plus enums for grabbed
 * actions, edge grab conditions and edge sides.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public struct EdgeGrabBoxDataObject
  {
    public int Frame;
    public EdgeGrabCondition EdgeGrabCondition;
    
    [Inspector.Space(10f)]
    public bool OverrideRect;
    /// <summary>
    /// Rect is drawn in the inspector only when OverrideRect is true, passed as 1.
    /// </summary>
    [Inspector.DrawIf("OverrideRect", 1)]
    public SimpleAABB Rect;
    
    public FP GrabVelocityThreshold;
  }
  
  
  public enum GrabbedAction
  {
    None = 0,
    Throw,
    Swing,
    Shoot
  }

  public enum EdgeGrabCondition
  {
    None = 0,
    Always,
    OnGoingUp,
    OnGoingDown
  }

  public enum EdgeSide
  {
    Left = 0,
    Right
  }
}
