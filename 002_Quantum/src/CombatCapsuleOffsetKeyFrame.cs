/*
 * One combat capsule offset keyframe: a frame, a 3D local offset and a 2D global offset.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
  [System.Serializable]
  public struct CombatCapsuleOffsetKeyFrame
  {
    public int       Frame;
    public FPVector3 LocalOffset;
    public FPVector2 GlobalOffset;
  }
}
