/*
 * Query3D bundles a query's type, parameters, options, layer mask and indices, and QueryManifold3D
 * holds an entry with a triangle index; compound parts and bucket members link to the next record
 * by int index rather than by pointer.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime;
  using static PhysicsCommon;
  
  internal unsafe struct Query3D {
    public QueryType Type;
    public QueryParameters3D Parameters;
    public QueryOptions Options;
    public int LayerMask;
    public int HitCollectionIndex;
    public int EntryIndex;
    public bool IsPartOfCompound;
    public int NextInCompound;
  }
  
  internal unsafe struct QueryManifold3D {
    public int Entry;
    public int NextInBucket;
    public int TriIndex;
  }
}
