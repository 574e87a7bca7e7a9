using Photon.Deterministic;

namespace Quantum.Core {
  public partial class DynamicScene {
    /// <summary>
    ///   Retrieves a new or (cheaper) recycled Pair. The caller should assign all
    ///   field values.
    /// </summary>
    private DynamicScene.Manifold GetPair() {
      // The pool is lock-free, but the Count test and the Pop are separate steps, and Pop makes a
      // new manifold when the pool is empty.
      if (_contextData._manifoldPool.Count > 0) {
        return _contextData._manifoldPool.Pop();
      }

      return new Manifold();
    }

    /// <summary>
    ///   Releases a Pair back into the pool for recycling later
    /// </summary>
    private void ReleasePair(DynamicScene.Manifold m) {
      // Every field is reset, because GetPair callers write only some of them and Ignore or
      // contact data would otherwise leak into the next pair.
      m.A = null;
      m.B = null;
      m.Ignore = false;
      m.HasContactPoint2 = false;
      m.RaiseCollisionEvent = false;
      m.Island = null;
      m.ContactPoint = FPVector2.Zero;
      m.ContactPoint2 = FPVector2.Zero;
      m.ContactNormal = FPVector2.Zero;
      m.Penetration = FP._0;
      _contextData._manifoldPool.Push(m);
    }
  }
}
