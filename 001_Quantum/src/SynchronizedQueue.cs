/*
 * Guards a queue with one lock so several threads can enqueue and dequeue.
 */
namespace Quantum {
  using System.Collections.Generic;
  using Photon.Deterministic;

  internal class SynchronizedQueue<T> {
    private object        _lock = new object();
    private Queue<T> _queue = new Queue<T>();


    public void Enqueue(T value) {
      lock (_lock) {
        _queue.Enqueue(value);
      }
    }

    /// <summary>
    /// Checks and dequeues under the same lock. An empty queue returns false and a default value.
    /// </summary>
    public bool TryDequeue(out T value) {
      lock (_lock) {
        if (_queue.Count > 0) {
          value = _queue.Dequeue();
          return true;
        }
        
        value = default;
        return false;
      }
    }
  }
}
