namespace Quantum {
  using System;
  using System.Collections.Generic;
  using Quantum.Task;
  using System.Threading;

  /// <summary>
  /// Container for all <see cref="ComponentPrototype"/>s on a prototype.
  /// </summary>
  [Serializable]
  public class EntityPrototypeContainer : IComparer<ComponentPrototype> {

    /// <summary>
    /// 0 unsorted, 1 sorting, 2 sorted. CompareExchange lets exactly one thread sort while the
    /// others spin.
    /// </summary>
    AtomicInt _sortState;
    const int SortState_Unsorted = 0;
    const int SortState_Sorting = 1;
    const int SortState_Sorted = 2;

    /// <summary>
    /// The component prototypes of the entity prototype.
    /// </summary>
    public ComponentPrototype[] Components = Array.Empty<ComponentPrototype>();

    internal bool HasAnyListeners;

    internal void EnsureIsSorted() {
      while (true) {
        var sortState = _sortState.Value;
        if (sortState == SortState_Sorted) {
          break;
        }

        // Only the thread that wins the change from unsorted to sorting sorts. Any other thread
        // yields and retries until the state reads sorted.
        if (_sortState.CompareExchange(SortState_Sorting, SortState_Unsorted) == SortState_Unsorted) {
          Array.Sort(Components, this);

          // check if prototype contains materializer callbacks
          for (var i = 0; i < Components.Length && !HasAnyListeners; ++i) {
            HasAnyListeners = Components[i] is IEntityPrototypeMaterializedListener;
          }

          var oldState = _sortState.Exchange(SortState_Sorted);
          Assert.Always(oldState == SortState_Sorting);
          break;
        }

        Thread.Yield();
      }
    }

    /// <summary>
    /// Resets the sorting flags so that next materialization sorts components again.
    /// </summary>
    public void SetDirty() {
      // The listener flag is cleared before the state reset so the next sort recomputes it. This
      // is not guarded against a sort already in progress.
      HasAnyListeners = false;
      _sortState.Exchange(SortState_Unsorted);
    }

    int IComparer<ComponentPrototype>.Compare(ComponentPrototype x, ComponentPrototype y) {
      // Orders components by ascending type id. The subtraction is fine for small non-negative
      // ids.
      return x.ComponentTypeId - y.ComponentTypeId;
    }
  }
}
