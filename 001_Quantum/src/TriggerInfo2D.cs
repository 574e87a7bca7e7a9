/*
 * Bundles pointers to a 2D contact manifold and the two entries involved, plus a map and two
 * flags, into a value only this assembly can build.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Physics2D;

  public struct TriggerInfo2D {
    /// <summary>
    /// Only the pointers are stored, so reads see the pointed-to memory as it is when read.
    /// </summary>
    internal unsafe TriggerInfo2D(
      ManifoldData2D* manifold, 
      Entry2D* entryA, 
      Entry2D* entryB, 
      Map map, 
      bool isStatic, 
      bool isInverse) {
      _map = map;
      _manifold = manifold;
      _entryA = entryA;
      _entryB = entryB;
      _isStatic = isStatic;
      _isInverse = isInverse;
    }

    private Map _map;
    private bool _isStatic;
    private bool _isInverse;
    private unsafe ManifoldData2D* _manifold;
    private unsafe Entry2D* _entryA;
    private unsafe Entry2D* _entryB;
  }
}
