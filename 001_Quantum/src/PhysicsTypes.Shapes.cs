/*
 * Serializable static collider metadata used by both 2D and 3D map colliders, and the ways two
 * material values can be combined.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Core;
  using static Navigation;
  using Physics2D;
  using Physics3D;

  [Serializable]
  public struct StaticColliderData {
    public String   Name;
    public String   Tag;
    public Int32    Layer;
    public AssetRef Asset;
    public Boolean  IsTrigger;
    public Int32    ColliderIndex;
    public PhysicsCommon.StaticColliderMutableMode MutableMode;
  }

  [Serializable]
  public enum PhysicsCombineFunction {
    /// <summary>
    /// Values start at 1, so a default of 0 is not a defined function.
    /// </summary>
    Max = 1,
    Min = 2,
    Average = 3,
    Multiply = 4,
  }
}
