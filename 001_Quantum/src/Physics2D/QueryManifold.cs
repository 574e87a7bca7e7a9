/*
 * Chain node that holds an entry index and the index of the next node in its bucket.
 */
namespace Quantum.Physics2D {
  using System.Runtime.CompilerServices;

  internal struct QueryManifold {
    public int Entry;
    public int NextInBucket;
  }
}
