/*
 * Bundles a grabber entity and its EdgeGrab pointer with a stage edge entity, its StageEdge
 * pointer and a distance, so a candidate grab can be passed around as one value.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public struct EdgeGrabRequest
  {
    public EntityRef GrabberEntity;
    public unsafe EdgeGrab* Grabber;
    public EntityRef EdgeEntity;
    public unsafe StageEdge* Edge;
    public FP Distance;

    public unsafe EdgeGrabRequest(EntityRef grabberEntity, EdgeGrab* grabber, EntityRef edgeEntity, StageEdge* edge, FP distance)
    {
      this.GrabberEntity = grabberEntity;
      this.Grabber = grabber;
      this.EdgeEntity = edgeEntity;
      this.Edge = edge;
      this.Distance = distance;
    }
  }
}
