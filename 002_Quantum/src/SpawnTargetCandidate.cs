/*
 * A plain value pair that ties an entity reference to a 2D position, with both set together by the
 * constructor.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public struct SpawnTargetCandidate
  {
    public EntityRef Entity;
    public FPVector2 Position;

    public SpawnTargetCandidate(EntityRef entity, FPVector2 position)
    {
      Entity = entity;
      Position = position;
    }
  }
}
