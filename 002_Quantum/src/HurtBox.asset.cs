/*
 * Hurt box presets keyed by a hash ID, a wrapper for a collision layer index, hit box priorities
 * and combat interaction policies.
 */
using Photon.Deterministic;

namespace Quantum 
{
  [System.Serializable]
  public struct HurtBoxPreset
  {
    public HashString ID;
    public HurtBoxData[] HurtBoxes;
  }

  [System.Serializable]
  public struct CollisionLayer
  {
    public int LayerIndex;
  }
  
  public enum HitBoxPriority
  {
    Low,
    Medium,
    High
  }
  
  public enum CombatInteractionPolicy
  {
    Neutral,
    Ignore,
    Seek
  }
}
