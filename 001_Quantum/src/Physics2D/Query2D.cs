/*
 * One queued 2D physics query: its kind, parameters, filter options and layer mask, the index of
 * the collection that receives its hits, and links that chain queries belonging to one compound.
 */
namespace Quantum.Physics2D {
  using System;
  using Allocator;
  using Core;
  using Photon.Deterministic;
  using static Core.FrameBase;

  internal struct Query2D {
    public PhysicsCommon.QueryType Type;
    public QueryParameters2D Parameters;
    public QueryOptions Options;
    public Int32 LayerMask;
    public Int32 HitCollectionIndex;
    public Int32 EntryIndex;
    public Int64 VHeightRaw;
    public Int64 VPositionRaw;
    public Boolean IsPartOfCompound;
    public Int32 NextInCompound;
  }
}
