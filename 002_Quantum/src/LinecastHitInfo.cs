/*
 * Result of a linecast; Hit is a nullable struct, so HasValue tells whether a hit is stored.
 */
using Photon.Deterministic;
using Quantum.Physics2D;

namespace Quantum
{
  public struct LinecastHitInfo
  {
    public Hit?      Hit;
    public bool      Intersects;
    public FP        DistanceToIntersect;
    public bool      ForceStandOnThinPlatform;
    public int       HitLayer;
  }
}
