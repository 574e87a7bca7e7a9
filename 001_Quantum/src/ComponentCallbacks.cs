/*
 * Bundles the serialize delegate for one component type with optional hooks for when that
 * component is added or removed.
 */
namespace Quantum {
  using System.Runtime.CompilerServices;
  using Core;
  
  /// <summary>
  /// Holds serializers for Quantum components.
  /// </summary>
  public struct ComponentCallbacks {
    public ComponentSerializeDelegate Serialize;
    public ComponentChangedDelegate   OnAdded;
    public ComponentChangedDelegate   OnRemoved;

    /// <summary>
    /// This form sets both hooks to null, so code that reads OnAdded or OnRemoved must allow them
    /// to be absent.
    /// </summary>
    public ComponentCallbacks(ComponentSerializeDelegate serialize) {
      Serialize = serialize;
      OnAdded = null;
      OnRemoved = null;
    }

    public ComponentCallbacks(ComponentSerializeDelegate serialize, ComponentChangedDelegate onAdded, ComponentChangedDelegate onRemoved) {
      Serialize = serialize;
      OnAdded = onAdded;
      OnRemoved = onRemoved;
    }
  }
}
