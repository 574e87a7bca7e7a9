using System;
using System.Collections.Generic;
using Photon.Deterministic;

namespace Quantum {
  /// <summary>
  /// A serializable runtime container for entity prototypes.
  /// </summary>
  [Serializable]
  public partial class EntityPrototypeContainer : IComparer<ComponentPrototype> {
    /// <summary>
    /// Sorts and verifies component prototypes.
    /// </summary>
    internal void EnsureIsSorted() {
      // Sorting and checks run only once after each SetDirty call, and the lookup methods assert
      // they are not run while dirty.
      if (_needsSorting) {
        Array.Sort(_componentPrototypes, this);

        for (Int32 i = 0; i < _componentPrototypes.Length; ++i) {
          // Should be guaranteed by AssetResourceManagerCommon.
          Assert.Always(!(_componentPrototypes[i] is IRuntimeComponentPrototype), "Map cannot contain IRuntimeComponentPrototype!");
          // Only external component types can be stored, because each one is indexed by its
          // external component id.
          Assert.Always(ComponentTypeId.IsExternalTypeId(_componentPrototypes[i].GetTypeId(Frame.NoFrame)), "Map cannot contain internal component prototypes!");
          // After sorting, slot i must hold the prototype whose external id is i. This dense
          // layout lets GetComponentPrototype(Type) index directly without searching.
          Assert.Always(ComponentTypeId.GetExternalComponentId(_componentPrototypes[i].GetTypeId(Frame.NoFrame)) == i, "Map must contain all component prototypes and no duplicates!");
        }

        _needsSorting = false;
      }
    }

    /// <summary>
    /// Run this method after a container has been changed.
    /// </summary>
    public void SetDirty() {
      _needsSorting = true;
    }

    /// <summary>
    /// Returns the component prototype for a given component type.
    /// </summary>
    public ComponentPrototype GetComponentPrototype(Type type) {
      Assert.Always(_needsSorting == false);
      var typeId = ComponentTypeId.GetTypeId(type);
      var index = ComponentTypeId.GetExternalComponentId(typeId);
      Assert.Always(_componentPrototypes[index].GetTypeId(Frame.NoFrame) == typeId);
      return _componentPrototypes[index];
    }

    /// <summary>
    /// Returns the component prototype for a given component type id.
    /// </summary>
    public ComponentPrototype GetComponentPrototype(Int32 componentTypeId) {
      Assert.Always(_needsSorting == false);
      // A missing id yields a negative index, so the array access that follows throws rather than
      // returning a wrong prototype.
      var index = InternalBinarySearch(_componentPrototypes, componentTypeId);
      Assert.Always(_componentPrototypes[index].GetTypeId(Frame.NoFrame) == componentTypeId);
      return _componentPrototypes[index];
    }

    /// <summary>
    /// Compares two component prototypes based on their type id.
    /// </summary>
    Int32 IComparer<ComponentPrototype>.Compare(ComponentPrototype x, ComponentPrototype y) {
      // Subtraction is used as the ordering. It does not overflow as long as type ids stay small,
      // non-negative integers.
      return x.GetTypeId(Frame.NoFrame) - y.GetTypeId(Frame.NoFrame);
    }

    /// <summary>
    /// Returns the index of the match, or the bitwise complement of the insertion point when the id
    /// is absent, which is always negative.
    /// </summary>
    private static Int32 InternalBinarySearch(ComponentPrototype[] array, Int32 componentTypeId) {
      Int32 lo = 0;
      Int32 hi = array.Length - 1;
      while (lo <= hi) {
        // using unsigned shiftting to avoid number overflow
        Int32 i = (Int32)(((UInt32)hi + (UInt32)lo) >> 1);

        Int32 val = array[i].GetTypeId(Frame.NoFrame);
        if (val == componentTypeId) return i;
        if (val < componentTypeId) lo = i + 1;
        else hi = i - 1;
      }

      return ~lo;
    }
  }
}
