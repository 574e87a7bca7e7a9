/*
 * A hash set in which adding, removing and taking a snapshot array each lock the set, so callers
 * may use it from several threads.
 */
using System.Collections.Generic;
using System.Linq;

namespace Quantum {
  public class SynchonizedSet<T> {
    private readonly HashSet<T> _values = new HashSet<T>();
    public T[] Values {
      get {
        lock (_values) {
          return _values.ToArray();
        }
      }
    }

    public void Add(T value) {
      lock (_values) {
        _values.Add(value);
      }
    }

    public void Remove(T value) {
      lock (_values) {
        _values.Remove(value);
      }
    }
  }
}
